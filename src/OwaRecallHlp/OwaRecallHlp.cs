/*
 * Wraps one EWS binding for the recall page: each call runs through Answer, which turns an
 * exception or an error reply into null, and the first result is unpacked. RecallMsg is the main
 * path. It loads the sender, recipient, subject and sent-time fields with GetItemProps, checks
 * them with RcallValidate, and sends a new recall message to the same recipients with CreateItem.
 * When no owner is given, RcallValidate finds one: GetOwnerAddress reads the Sent Items store
 * entry id, GetMailboxDN cuts the DN out of it, and GetUserAddress resolves that DN to an address.
 * MakeExtPath and ConvertToMapiTag translate between integer MAPI tags and extended-field paths.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using RCallTypes;
using ZaldeRia.EWS.EX07.SP1;

namespace ZaldeRia.MsgRecall.OwaRecall
{
    /// <summary>
    /// EWS helper of the recall page: reads the user's mailbox and sends recall requests.
    /// Failed EWS calls give null, so the page shows its own message.
    /// </summary>
    public class OwaRecallHlp
    {
        /// <summary>
        /// The appSettings key of the default EWS address.
        /// </summary>
        public const string EWS_URL_SETTING = "OwaRecall.EwsUrl";

        private const int TAG_MBX_OWNER_DN = 268108034;     // PR_STORE_ENTRYID
        private const int ENTRYID_FIXED_LEN = 60;           // store entry id up to the server name

        private ExchangeServiceBinding m_esb;

        /// <summary>
        /// A null sUrl takes the address from the OwaRecall.EwsUrl appSetting; when that key is
        /// missing too, the binding gets no address.
        /// </summary>
        public OwaRecallHlp(string sUrl, ICredentials cred)
        {
            m_esb = new ExchangeServiceBinding();
            m_esb.Url = sUrl ?? ConfigurationManager.AppSettings[EWS_URL_SETTING];
            m_esb.Credentials = cred;
        }

        public static BaseFolderIdType MakeFolderId(DistinguishedFolderIdNameType name)
        {
            DistinguishedFolderIdType id = new DistinguishedFolderIdType();
            id.Id = name;
            return id;
        }

        public static BaseFolderIdType MakeFolderId(string sId, string sChangeKey)
        {
            FolderIdType id = new FolderIdType();
            id.Id = sId;
            id.ChangeKey = sChangeKey;
            return id;
        }

        /// <summary>
        /// The message of a one-request answer, or null when the call threw or EWS reported an
        /// error.
        /// </summary>
        private static T Answer<T>(Func<BaseResponseMessageType> call) where T : ResponseMessageType
        {
            BaseResponseMessageType res;
            try
            {
                // Network, authentication and SOAP errors all end here as null, so callers cannot
                // tell failures apart.
                res = call();
            }
            catch (Exception)
            {
                return null;
            }
            // Only the first response message is read; every request built in this class names a
            // single folder, item or name.
            if (res == null || res.ResponseMessages == null || res.ResponseMessages.Items == null || res.ResponseMessages.Items.Length == 0)
                return null;
            ResponseMessageType msg = res.ResponseMessages.Items[0];
            // Warning replies count as answers, and a reply of another message type than T also
            // gives null through the as cast.
            return (msg.ResponseClass == ResponseClassType.Error) ? null : msg as T;
        }

        /// <summary>
        /// "0x0FFB" with Binary gives 0x0FFB0102.
        /// </summary>
        public static int ConvertToMapiTag(PathToExtendedFieldType path)
        {
            // A property type not listed below keeps type 0, so the result carries only the tag in
            // its high word.
            int iType = 0;
            switch (path.PropertyType)
            {
                case MapiPropertyTypeType.Binary:     iType = 0x0102; break;
                case MapiPropertyTypeType.Boolean:    iType = 0x000B; break;
                case MapiPropertyTypeType.Integer:    iType = 0x0003; break;
                case MapiPropertyTypeType.String:     iType = 0x001F; break;
                case MapiPropertyTypeType.SystemTime: iType = 0x0040; break;
            }
            // Convert.ToInt32 with base 16 accepts the "0x" prefix; for example "0x0037" with
            // String gives 0x0037 << 16 | 0x001F = 0x0037001F.
            return (Convert.ToInt32(path.PropertyTag, 16) << 16) | iType;
        }

        private static PathToExtendedFieldType MakeExtPath(int iTag)
        {
            PathToExtendedFieldType path = new PathToExtendedFieldType();
            // The high word becomes the tag text: 0x0037001F gives "0x0037", and its low word
            // 0x001F gives String, which reverses ConvertToMapiTag for the five listed types.
            path.PropertyTag = "0x" + (iTag >> 16).ToString("X4");
            switch (iTag & 0xFFFF)
            {
                case 0x0102: path.PropertyType = MapiPropertyTypeType.Binary; break;
                case 0x000B: path.PropertyType = MapiPropertyTypeType.Boolean; break;
                case 0x0003: path.PropertyType = MapiPropertyTypeType.Integer; break;
                case 0x0040: path.PropertyType = MapiPropertyTypeType.SystemTime; break;
                // Any low word not listed, 0x001F included, maps to String.
                default:     path.PropertyType = MapiPropertyTypeType.String; break;
            }
            return path;
        }

        /// <summary>
        /// The mailbox DN at the end of a private store entry id: after the fixed part come the
        /// server name and the DN, each ending in a NUL.
        /// </summary>
        public static string GetMailboxDN(ExtendedPropertyType prop)
        {
            try
            {
                // The Binary extended property arrives as base64 text; a non-string Item or bad
                // base64 throws and ends as null below.
                byte[] eid = Convert.FromBase64String((string)prop.Item);
                // The search for the NUL after the server name starts at the fixed length; an id
                // shorter than that makes IndexOf throw, which also gives null.
                int iServerEnd = Array.IndexOf(eid, (byte)0, ENTRYID_FIXED_LEN);
                int iDNEnd = Array.IndexOf(eid, (byte)0, iServerEnd + 1);
                if (iServerEnd < 0 || iDNEnd < 0)
                    return null;
                // The DN is the bytes strictly between the two NULs; for example, NULs at 70 and
                // 95 give the 24 bytes 71 to 94.
                return Encoding.ASCII.GetString(eid, iServerEnd + 1, iDNEnd - iServerEnd - 1);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds one unindexed field path per URI, in the given order; fields must not be null,
        /// since it is iterated without a check.
        /// </summary>
        public static BasePathToElementType[] GetRcallFields(UnindexedFieldURIType[] fields)
        {
            List<BasePathToElementType> paths = new List<BasePathToElementType>();
            foreach (UnindexedFieldURIType f in fields)
            {
                PathToUnindexedFieldType path = new PathToUnindexedFieldType();
                path.FieldURI = f;
                paths.Add(path);
            }
            return paths.ToArray();
        }

        /// <summary>
        /// Paths of the extended properties with these MAPI tags; null gives none.
        /// </summary>
        public static BasePathToElementType[] GetRecallProps(int[] tags)
        {
            List<BasePathToElementType> paths = new List<BasePathToElementType>();
            foreach (int iTag in tags ?? new int[0])
                paths.Add(MakeExtPath(iTag));
            return paths.ToArray();
        }

        /// <summary>
        /// Requests IdOnly plus the given fields and extended tags, so no other folder properties
        /// come back; fields must be non-null, while extTags may be null.
        /// </summary>
        public BaseFolderType GetFolderProps(BaseFolderIdType fldId, UnindexedFieldURIType[] fields, int[] extTags)
        {
            GetFolderType req = new GetFolderType();
            List<BasePathToElementType> props = new List<BasePathToElementType>(GetRcallFields(fields));
            props.AddRange(GetRecallProps(extTags));
            req.FolderShape = new FolderResponseShapeType();
            req.FolderShape.BaseShape = DefaultShapeNamesType.IdOnly;
            req.FolderShape.AdditionalProperties = props.ToArray();
            req.FolderIds = new BaseFolderIdType[] { fldId };

            // Null when the call fails or no folder comes back; otherwise the one requested
            // folder.
            FolderInfoResponseMessageType res = Answer<FolderInfoResponseMessageType>(() => m_esb.GetFolder(req));
            return (res == null || res.Folders == null || res.Folders.Length == 0) ? null : res.Folders[0];
        }

        /// <summary>
        /// Resolves a name or DN against the directory; only the first resolution is returned, and
        /// bFullContact asks for contact data besides the mailbox.
        /// </summary>
        public ResolutionType GetUserAddress(string sName, bool bFullContact)
        {
            ResolveNamesType req = new ResolveNamesType();
            req.UnresolvedEntry = sName;
            req.ReturnFullContactData = bFullContact;

            ResolveNamesResponseMessageType res = Answer<ResolveNamesResponseMessageType>(() => m_esb.ResolveNames(req));
            return (res == null || res.ResolutionSet == null || res.ResolutionSet.Resolution == null || res.ResolutionSet.Resolution.Length == 0) ? null : res.ResolutionSet.Resolution[0];
        }

        public BaseFolderType[] GetSubFolders(BaseFolderIdType fldId)
        {
            FindFolderType req = new FindFolderType();
            req.Traversal = FolderQueryTraversalType.Shallow;
            req.FolderShape = new FolderResponseShapeType();
            req.FolderShape.BaseShape = DefaultShapeNamesType.Default;
            req.ParentFolderIds = new BaseFolderIdType[] { fldId };

            FindFolderResponseMessageType res = Answer<FindFolderResponseMessageType>(() => m_esb.FindFolder(req));
            return (res == null || res.RootFolder == null) ? null : res.RootFolder.Folders;
        }

        /// <summary>
        /// At most iMax items of the folder from offset iOff (0 is the first).
        /// </summary>
        public ItemType[] GetItems(BaseFolderIdType fldId, int iOff, int iMax)
        {
            FindItemType req = new FindItemType();
            req.Traversal = ItemQueryTraversalType.Shallow;
            req.ItemShape = new ItemResponseShapeType();
            req.ItemShape.BaseShape = DefaultShapeNamesType.Default;
            req.Item = new IndexedPageViewType();
            // The page is counted from the beginning of the folder in the server's order; for
            // example, iOff 20 and iMax 10 return the 21st to 30th items, or fewer near the end.
            req.Item.Offset = iOff;
            req.Item.MaxEntriesReturned = iMax;
            // Without this flag the serializer leaves MaxEntriesReturned out, and iMax would have
            // no effect.
            req.Item.MaxEntriesReturnedSpecified = true;
            req.Item.BasePoint = IndexBasePointType.Beginning;
            req.ParentFolderIds = new BaseFolderIdType[] { fldId };

            FindItemResponseMessageType res = Answer<FindItemResponseMessageType>(() => m_esb.FindItem(req));
            // A root folder holding anything other than plain items, such as grouped items, is
            // treated like a failure.
            if (res == null || res.RootFolder == null || !(res.RootFolder.Item is ArrayOfRealItemsType))
                return null;
            return ((ArrayOfRealItemsType)res.RootFolder.Item).Items;
        }

        public ItemType GetItemProps(string sId, BasePathToElementType[] fields, BasePathToElementType[] extProps, BodyTypeResponseType bodyType)
        {
            GetItemType req = new GetItemType();
            // Either path list may be null; the two are joined into one AdditionalProperties list
            // on top of IdOnly.
            List<BasePathToElementType> props = new List<BasePathToElementType>(fields ?? new BasePathToElementType[0]);
            props.AddRange(extProps ?? new BasePathToElementType[0]);
            req.ItemShape = new ItemResponseShapeType();
            req.ItemShape.BaseShape = DefaultShapeNamesType.IdOnly;
            req.ItemShape.BodyType = bodyType;
            req.ItemShape.BodyTypeSpecified = true;
            req.ItemShape.AdditionalProperties = props.ToArray();
            ItemIdType id = new ItemIdType();
            id.Id = sId;
            req.ItemIds = new ItemIdType[] { id };

            ItemInfoResponseMessageType res = Answer<ItemInfoResponseMessageType>(() => m_esb.GetItem(req));
            return (res == null || res.Items == null || res.Items.Items == null || res.Items.Items.Length == 0) ? null : res.Items.Items[0];
        }

        /// <summary>
        /// The SMTP address of the mailbox owner, read from the Sent Items' store entry id.
        /// </summary>
        private string GetOwnerAddress()
        {
            // Sent Items serves only as a folder of the user's own mailbox, whose store entry id
            // names the owner; no other field is requested.
            BaseFolderType fld = GetFolderProps(MakeFolderId(DistinguishedFolderIdNameType.sentitems), new UnindexedFieldURIType[0], new int[] { TAG_MBX_OWNER_DN });
            if (fld == null || fld.ExtendedProperty == null)
                return null;
            foreach (ExtendedPropertyType prop in fld.ExtendedProperty)
            {
                // The tag is rebuilt from the returned path, so it matches only when the reply
                // carries the tag and Binary type that MakeExtPath sent.
                if (ConvertToMapiTag(prop.ExtendedFieldURI) != TAG_MBX_OWNER_DN)
                    continue;
                string sDN = GetMailboxDN(prop);
                // A DN that cannot be cut out skips the directory lookup; the first matching
                // property decides the result, even when that result is null.
                ResolutionType res = (sDN == null) ? null : GetUserAddress(sDN, false);
                return (res == null || res.Mailbox == null) ? null : res.Mailbox.EmailAddress;
            }
            return null;
        }

        /// <summary>
        /// Whether a recall request can be made for the item: a sent e-mail message of the
        /// mailbox owner, with sender, recipients, subject and sent time. sOwner null means the
        /// owner of the mailbox.
        /// </summary>
        public RcallRes RcallValidate(ItemType item, string sOwner)
        {
            if (item == null)
                return RcallRes.CannotGetItem;

            MessageType msg = item as MessageType;
            // StartsWith, ignoring case, also admits derived classes that begin with "IPM.Note"; a
            // MessageType with any other class is refused.
            if (msg == null || item.ItemClass == null || !item.ItemClass.StartsWith("IPM.Note", StringComparison.OrdinalIgnoreCase))
                return RcallRes.WrongItemType;
            if (msg.IsDraftSpecified && msg.IsDraft)
                return RcallRes.ItemNotSent;
            if (msg.From == null || msg.From.Item == null || string.IsNullOrEmpty(msg.From.Item.EmailAddress))
                return RcallRes.BlankFrom;
            if ((msg.ToRecipients == null || msg.ToRecipients.Length == 0) &&
                (msg.CcRecipients == null || msg.CcRecipients.Length == 0) &&
                (msg.BccRecipients == null || msg.BccRecipients.Length == 0))
                return RcallRes.NoRecipients;
            // An empty subject passes; only a missing subject or a missing sent time fails.
            if (msg.Subject == null || !msg.DateTimeSentSpecified)
                return RcallRes.InvalidItemProps;

            // The owner lookup (two EWS calls) comes after all item checks, so an invalid item
            // costs no further call.
            if (sOwner == null)
                sOwner = GetOwnerAddress();
            if (sOwner == null)
                return RcallRes.UnknownError;
            if (string.Compare(sOwner, msg.From.Item.EmailAddress, true) != 0)
                return RcallRes.NotSender;

            return RcallRes.Success;
        }

        /// <summary>
        /// Sends the recall request of a message to all its recipients, each in the field of the
        /// original (To, Cc, Bcc): class IPM_DALNORIX_RECALL, subject "Recall: " + subject, and a
        /// read receipt when bNotify.
        /// </summary>
        public RcallRes RecallMsg(string sId, bool bNotify)
        {
            // Only the six fields that RcallValidate and the recall message use are requested,
            // with no extended properties.
            ItemType item = GetItemProps(sId,
                GetRcallFields(new UnindexedFieldURIType[] {
                    UnindexedFieldURIType.itemSubject, UnindexedFieldURIType.itemDateTimeSent, UnindexedFieldURIType.messageFrom,
                    UnindexedFieldURIType.messageToRecipients, UnindexedFieldURIType.messageCcRecipients, UnindexedFieldURIType.messageBccRecipients }),
                null, BodyTypeResponseType.Text);

            RcallRes res = RcallValidate(item, null);
            if (res != RcallRes.Success)
                return res;

            // RcallValidate returns Success only for a MessageType, so this cast holds.
            MessageType orig = (MessageType)item;

            MessageType msg = new MessageType();
            msg.ItemClass = rcalldefs.IPM_DALNORIX_RECALL;
            msg.Subject = rcalldefs.IPM_RECALL_SBJ_PRFX + orig.Subject;
            msg.Body = new BodyType();
            msg.Body.BodyType1 = BodyTypeType.Text;
            // IPM_RECALL_BDY receives the sender's display name, or the address when the name is
            // null, as {0} and the original subject as {1}.
            msg.Body.Value = string.Format(rcalldefs.IPM_RECALL_BDY, orig.From.Item.Name ?? orig.From.Item.EmailAddress, orig.Subject);
            msg.ToRecipients = orig.ToRecipients;
            msg.CcRecipients = orig.CcRecipients;
            msg.BccRecipients = orig.BccRecipients;
            // A read receipt request appears in MIME as a Disposition-Notification-To header,
            // which DoRecall in the transport agent reads as the wish to be notified.
            msg.IsReadReceiptRequested = bNotify;
            msg.IsReadReceiptRequestedSpecified = true;

            CreateItemType req = new CreateItemType();
            // SendOnly sends the request without keeping a copy in Sent Items.
            req.MessageDisposition = MessageDispositionType.SendOnly;
            req.MessageDispositionSpecified = true;
            req.Items = new NonEmptyArrayOfAllItemsType();
            req.Items.Items = new ItemType[] { msg };

            // Answer is asked for the base message type, so any non-error reply counts as sent;
            // nothing of the created item is read.
            return (Answer<ResponseMessageType>(() => m_esb.CreateItem(req)) == null) ? RcallRes.RecallFailed : RcallRes.Success;
        }
    }
}
