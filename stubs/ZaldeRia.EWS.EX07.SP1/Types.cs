// Stand-in for the generated Exchange Web Services proxy (ZaldeRia.EWS.EX07.SP1): the EWS types
// that the recall page and OwaRecallHlp use, with the EWS names, and the request and response
// types that ExchangeServiceBinding (Binding.cs) answers.
namespace ZaldeRia.EWS.EX07.SP1
{
    using System;

    /// <summary>
    /// Only two distinguished folder names exist in this stub. The EWS schema defines many more,
    /// such as inbox, drafts and deleteditems.
    /// </summary>
    public enum DistinguishedFolderIdNameType { msgfolderroot, sentitems }
    public enum UnindexedFieldURIType
    {
        folderDisplayName, folderTotalCount,
        itemSubject, itemDateTimeSent, itemBody,
        messageFrom, messageToRecipients, messageCcRecipients, messageBccRecipients,
    }
    public enum BodyTypeResponseType { Text }
    public enum BodyTypeType { Text }
    public enum MapiPropertyTypeType { Binary, Boolean, Integer, String, SystemTime }
    public enum DefaultShapeNamesType { IdOnly, Default }
    public enum ResponseClassType { Success, Error }
    public enum FolderQueryTraversalType { Shallow }
    public enum ItemQueryTraversalType { Shallow }
    public enum IndexBasePointType { Beginning }
    public enum MessageDispositionType { SendOnly }

    public abstract class BasePathToElementType { }
    public class PathToUnindexedFieldType : BasePathToElementType { public UnindexedFieldURIType FieldURI; }
    public class PathToExtendedFieldType : BasePathToElementType
    {
        public string PropertyTag;
        public MapiPropertyTypeType PropertyType;
    }

    public abstract class BaseFolderIdType { }
    public class FolderIdType : BaseFolderIdType { public string Id; public string ChangeKey; }
    public class DistinguishedFolderIdType : BaseFolderIdType { public DistinguishedFolderIdNameType Id; }

    public class ExtendedPropertyType
    {
        public PathToExtendedFieldType ExtendedFieldURI;
        public object Item;
    }

    public class BaseFolderType
    {
        public FolderIdType FolderId;
        public string DisplayName;
        public int TotalCount;
        public bool TotalCountSpecified;
        public ExtendedPropertyType[] ExtendedProperty;
    }
    public class FolderType : BaseFolderType { }

    public class ItemIdType { public string Id; }
    public class BodyType { public BodyTypeType BodyType1; public string Value; }
    public class EmailAddressType { public string Name; public string EmailAddress; public string RoutingType; }
    public class SingleRecipientType { public EmailAddressType Item; }

    public class ItemType
    {
        public ItemIdType ItemId;
        public string ItemClass;
        public string Subject;
        public BodyType Body;
        public DateTime DateTimeSent;
        public bool DateTimeSentSpecified;
        public string DisplayTo;
        public bool IsDraft;
        public bool IsDraftSpecified;
    }
    public class MessageType : ItemType
    {
        public SingleRecipientType From;
        public EmailAddressType[] ToRecipients;
        public EmailAddressType[] CcRecipients;
        public EmailAddressType[] BccRecipients;
        public bool IsReadReceiptRequested;
        public bool IsReadReceiptRequestedSpecified;
    }
    public class ContactItemType : ItemType { public string DisplayName; }
    public class ResolutionType { public EmailAddressType Mailbox; public ContactItemType Contact; }

    // Requests
    public class FolderResponseShapeType { public DefaultShapeNamesType BaseShape; public BasePathToElementType[] AdditionalProperties; }
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;
        public BodyTypeResponseType BodyType;
        public bool BodyTypeSpecified;
        public BasePathToElementType[] AdditionalProperties;
    }
    public class IndexedPageViewType { public int Offset; public int MaxEntriesReturned; public bool MaxEntriesReturnedSpecified; public IndexBasePointType BasePoint; }
    public class GetFolderType { public FolderResponseShapeType FolderShape; public BaseFolderIdType[] FolderIds; }
    public class FindFolderType { public FolderQueryTraversalType Traversal; public FolderResponseShapeType FolderShape; public BaseFolderIdType[] ParentFolderIds; }
    public class FindItemType
    {
        public ItemQueryTraversalType Traversal;
        public ItemResponseShapeType ItemShape;
        public IndexedPageViewType Item;
        public BaseFolderIdType[] ParentFolderIds;
    }
    public class GetItemType { public ItemResponseShapeType ItemShape; public ItemIdType[] ItemIds; }
    public class ResolveNamesType { public string UnresolvedEntry; public bool ReturnFullContactData; }
    public class NonEmptyArrayOfAllItemsType { public ItemType[] Items; }
    public class CreateItemType
    {
        public MessageDispositionType MessageDisposition;
        public bool MessageDispositionSpecified;
        public NonEmptyArrayOfAllItemsType Items;
    }

    // Responses
    public class ResponseMessageType { public ResponseClassType ResponseClass; }
    /// <summary>
    /// Response messages here carry only ResponseClass. In EWS each response message also has a
    /// ResponseCode and MessageText.
    /// </summary>
    public class ArrayOfResponseMessagesType { public ResponseMessageType[] Items; }
    public class BaseResponseMessageType { public ArrayOfResponseMessagesType ResponseMessages; }
    public class FolderInfoResponseMessageType : ResponseMessageType { public BaseFolderType[] Folders; }
    public class FindFolderParentType { public BaseFolderType[] Folders; }
    public class FindFolderResponseMessageType : ResponseMessageType { public FindFolderParentType RootFolder; }
    public class ArrayOfRealItemsType { public ItemType[] Items; }
    /// <summary>
    /// Unlike EWS, this type lacks the paging fields IndexedPagingOffset, TotalItemsInView and
    /// IncludesLastItemInRange.
    /// </summary>
    public class FindItemParentType { public object Item; }
    public class FindItemResponseMessageType : ResponseMessageType { public FindItemParentType RootFolder; }
    public class ItemInfoResponseMessageType : ResponseMessageType { public ArrayOfRealItemsType Items; }
    public class ArrayOfResolutionType { public ResolutionType[] Resolution; }
    public class ResolveNamesResponseMessageType : ResponseMessageType { public ArrayOfResolutionType ResolutionSet; }
    public class GetFolderResponseType : BaseResponseMessageType { }
    public class FindFolderResponseType : BaseResponseMessageType { }
    public class FindItemResponseType : BaseResponseMessageType { }
    public class GetItemResponseType : BaseResponseMessageType { }
    public class ResolveNamesResponseType : BaseResponseMessageType { }
    public class CreateItemResponseType : BaseResponseMessageType { }
}
