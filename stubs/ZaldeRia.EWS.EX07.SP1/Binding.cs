// Stand-in for Exchange Web Services: ExchangeServiceBinding serves one mailbox from an XML file
// named by the setting "EwsStub.MailboxFile" and "sends" a CreateItem by writing the message as
// .eml into the folder of the setting "EwsStub.PickupDir" (appSettings of the site, else the
// environment variable of the same name), with its MAPI class in
// the header X-MAPI-Message-Class. The mailbox owner's store entry id (PR_STORE_ENTRYID,
// 0x0FFB0102) comes back in the layout of an Exchange private mailbox store entry id.
namespace ZaldeRia.EWS.EX07.SP1
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml.Serialization;

    public class StubAddress
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Address;
    }

    public class StubFolder
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Parent;
        [XmlAttribute] public string Distinguished;
    }

    public class StubMessage
    {
        [XmlAttribute] public string Id;
        [XmlAttribute] public string Folder;
        [XmlAttribute] public string Class = "IPM.Note";
        [XmlAttribute] public bool Draft;
        public DateTime? Sent;
        public StubAddress From;
        public List<StubAddress> To = new List<StubAddress>();
        public List<StubAddress> Cc = new List<StubAddress>();
        public List<StubAddress> Bcc = new List<StubAddress>();
        public string Subject;
        public string Body;
    }

    [XmlRoot("Mailbox")]
    public class StubMailbox
    {
        public StubAddress Owner;
        public string OwnerDN;
        public string Server;
        public List<StubFolder> Folders = new List<StubFolder>();
        public List<StubMessage> Messages = new List<StubMessage>();
    }

    public class ExchangeServiceBinding
    {
        /// <summary>
        /// This stub never reads Url or Credentials. Each call reads the mailbox file instead,
        /// while the real binding posts each SOAP request to Url with these credentials.
        /// </summary>
        public string Url;
        public ICredentials Credentials;

        private const string TAG_STORE_ENTRYID = "0x0FFB";

        private static string Setting(string sName)
        {
            return ConfigurationManager.AppSettings[sName] ?? Environment.GetEnvironmentVariable(sName);
        }

        private static StubMailbox Load()
        {
            using (FileStream fs = File.OpenRead(Setting("EwsStub.MailboxFile")))
                return (StubMailbox)new XmlSerializer(typeof(StubMailbox)).Deserialize(fs);
        }

        /// <summary>
        /// Error responses here set only ResponseClass. A real EWS error message also gives a
        /// ResponseCode and MessageText, so callers of this stub cannot tell one error from
        /// another.
        /// </summary>
        private static T Error<T>() where T : BaseResponseMessageType, new()
        {
            T res = new T();
            res.ResponseMessages = new ArrayOfResponseMessagesType { Items = new ResponseMessageType[] { new ResponseMessageType { ResponseClass = ResponseClassType.Error } } };
            return res;
        }

        private static T Answer<T>(ResponseMessageType msg) where T : BaseResponseMessageType, new()
        {
            T res = new T();
            res.ResponseMessages = new ArrayOfResponseMessagesType { Items = new ResponseMessageType[] { msg } };
            return res;
        }

        private static StubFolder FindFolder(StubMailbox mbx, BaseFolderIdType id)
        {
            DistinguishedFolderIdType did = id as DistinguishedFolderIdType;
            string sId = (did == null) ? ((FolderIdType)id).Id : null;
            return mbx.Folders.FirstOrDefault(f => did != null ? f.Distinguished == did.Id.ToString() : f.Id == sId);
        }

        private static FolderType MakeFolder(StubMailbox mbx, StubFolder f, BasePathToElementType[] props)
        {
            FolderType fld = new FolderType
            {
                FolderId = new FolderIdType { Id = f.Id },
                DisplayName = f.Name,
                TotalCount = mbx.Messages.Count(m => m.Folder == f.Id),
                TotalCountSpecified = true,
            };
            List<ExtendedPropertyType> ext = new List<ExtendedPropertyType>();
            foreach (PathToExtendedFieldType p in (props ?? new BasePathToElementType[0]).OfType<PathToExtendedFieldType>())
            {
                if (string.Compare(p.PropertyTag, TAG_STORE_ENTRYID, true) == 0 && p.PropertyType == MapiPropertyTypeType.Binary)
                    ext.Add(new ExtendedPropertyType { ExtendedFieldURI = p, Item = Convert.ToBase64String(StoreEntryId(mbx)) });
            }
            fld.ExtendedProperty = ext.Count > 0 ? ext.ToArray() : null;
            return fld;
        }

        /// <summary>
        /// A private mailbox store entry id: flags, provider UID, version, flag, "emsmdb.dll",
        /// wrapped flags, wrapped provider UID, wrapped type, server name and mailbox DN.
        /// </summary>
        private static byte[] StoreEntryId(StubMailbox mbx)
        {
            List<byte> b = new List<byte>(new byte[4]);
            b.AddRange(new byte[] { 0x38, 0xA1, 0xBB, 0x10, 0x05, 0xE5, 0x10, 0x1A, 0xA1, 0xBB, 0x08, 0x00, 0x2B, 0x2A, 0x56, 0xC2 });
            b.AddRange(new byte[] { 0, 0 });
            byte[] dll = new byte[14];
            Encoding.ASCII.GetBytes("emsmdb.dll").CopyTo(dll, 0);
            b.AddRange(dll);
            b.AddRange(new byte[4]);
            b.AddRange(new byte[] { 0x1B, 0x55, 0xFA, 0x20, 0xAA, 0x66, 0x11, 0xCD, 0x9B, 0xC8, 0x00, 0xAA, 0x00, 0x2F, 0xC4, 0x5A });
            b.AddRange(new byte[] { 0x0C, 0, 0, 0 });
            b.AddRange(Encoding.ASCII.GetBytes(mbx.Server + "\0" + mbx.OwnerDN + "\0"));
            return b.ToArray();
        }

        private static EmailAddressType Addr(StubAddress a)
        {
            return new EmailAddressType { Name = a.Name, EmailAddress = a.Address, RoutingType = "SMTP" };
        }

        private static EmailAddressType[] Addrs(List<StubAddress> list)
        {
            return list.Count == 0 ? null : list.Select(Addr).ToArray();
        }

        private static ItemType MakeItem(StubMessage m, bool bFull)
        {
            ItemType item = m.Class.StartsWith("IPM.Note", StringComparison.OrdinalIgnoreCase) ? new MessageType() : new ItemType();
            item.ItemId = new ItemIdType { Id = m.Id };
            item.ItemClass = m.Class;
            item.Subject = m.Subject;
            item.DisplayTo = string.Join("; ", m.To.Select(a => a.Name ?? a.Address).ToArray());
            item.DateTimeSent = m.Sent ?? DateTime.MinValue;
            item.DateTimeSentSpecified = m.Sent.HasValue;
            item.IsDraft = m.Draft;
            item.IsDraftSpecified = true;
            MessageType msg = item as MessageType;
            if (bFull)
            {
                item.Body = new BodyType { BodyType1 = BodyTypeType.Text, Value = m.Body };
                if (msg != null)
                {
                    msg.From = (m.From == null) ? null : new SingleRecipientType { Item = Addr(m.From) };
                    msg.ToRecipients = Addrs(m.To);
                    msg.CcRecipients = Addrs(m.Cc);
                    msg.BccRecipients = Addrs(m.Bcc);
                }
            }
            return item;
        }

        public GetFolderResponseType GetFolder(GetFolderType request)
        {
            if (!File.Exists(Setting("EwsStub.MailboxFile") ?? ""))
                return Error<GetFolderResponseType>();  // ErrorNonExistentMailbox
            StubMailbox mbx = Load();
            // Only the first requested folder id is answered. Real EWS returns one response
            // message for each id in FolderIds.
            StubFolder f = FindFolder(mbx, request.FolderIds[0]);
            if (f == null)
                return Error<GetFolderResponseType>();  // ErrorFolderNotFound
            return Answer<GetFolderResponseType>(new FolderInfoResponseMessageType { Folders = new BaseFolderType[] { MakeFolder(mbx, f, request.FolderShape.AdditionalProperties) } });
        }

        public FindFolderResponseType FindFolder(FindFolderType request)
        {
            StubMailbox mbx = Load();
            StubFolder parent = FindFolder(mbx, request.ParentFolderIds[0]);
            if (parent == null)
                return Error<FindFolderResponseType>();  // ErrorFolderNotFound
            // FolderShape is ignored, so child folders come back without extended properties. Real
            // EWS returns the properties the shape asks for.
            BaseFolderType[] flds = mbx.Folders.Where(f => f.Parent == parent.Id).Select(f => (BaseFolderType)MakeFolder(mbx, f, null)).ToArray();
            return Answer<FindFolderResponseType>(new FindFolderResponseMessageType { RootFolder = new FindFolderParentType { Folders = flds } });
        }

        /// <summary>
        /// Newest first; the page view gives offset and count.
        /// </summary>
        public FindItemResponseType FindItem(FindItemType request)
        {
            StubMailbox mbx = Load();
            StubFolder f = FindFolder(mbx, request.ParentFolderIds[0]);
            if (f == null)
                return Error<FindItemResponseType>();  // ErrorFolderNotFound
            // ItemShape is ignored, so every item carries the same summary fields. Real EWS
            // returns the fields the shape names.
            ItemType[] items = mbx.Messages.Where(m => m.Folder == f.Id).OrderByDescending(m => m.Sent ?? DateTime.MaxValue).Skip(request.Item.Offset).Take(request.Item.MaxEntriesReturned).Select(m => MakeItem(m, false)).ToArray();
            return Answer<FindItemResponseType>(new FindItemResponseMessageType
            {
                RootFolder = new FindItemParentType { Item = new ArrayOfRealItemsType { Items = items } }
            });
        }

        public GetItemResponseType GetItem(GetItemType request)
        {
            // Only the first item id is looked up, and the body always comes back as text. Real
            // EWS answers every id and honours the requested body type.
            StubMessage m = Load().Messages.FirstOrDefault(x => x.Id == request.ItemIds[0].Id);
            if (m == null)
                return Error<GetItemResponseType>();  // ErrorItemNotFound
            return Answer<GetItemResponseType>(new ItemInfoResponseMessageType { Items = new ArrayOfRealItemsType { Items = new ItemType[] { MakeItem(m, true) } } });
        }

        public ResolveNamesResponseType ResolveNames(ResolveNamesType request)
        {
            StubMailbox mbx = Load();
            // Only an exact, case-insensitive match of the owner's DN or address resolves. Real
            // EWS also matches partial names against the directory and contacts, and it may return
            // several resolutions.
            if (string.Compare(request.UnresolvedEntry, mbx.OwnerDN, true) != 0 && string.Compare(request.UnresolvedEntry, mbx.Owner.Address, true) != 0)
                return Error<ResolveNamesResponseType>();  // ErrorNameResolutionNoResults
            ResolutionType res = new ResolutionType { Mailbox = Addr(mbx.Owner) };
            if (request.ReturnFullContactData)
                res.Contact = new ContactItemType { DisplayName = mbx.Owner.Name };
            return Answer<ResolveNamesResponseType>(new ResolveNamesResponseMessageType { ResolutionSet = new ArrayOfResolutionType { Resolution = new ResolutionType[] { res } } });
        }

        /// <summary>
        /// Sends each message: it is written as .eml into the pickup folder, from the owner.
        /// </summary>
        public CreateItemResponseType CreateItem(CreateItemType request)
        {
            StubMailbox mbx = Load();
            // MessageDisposition is ignored, and each item must be a MessageType. Real EWS also
            // accepts other item types.
            foreach (MessageType msg in request.Items.Items)
            {
                StringBuilder eml = new StringBuilder();
                eml.Append("From: " + mbx.Owner.Name + " <" + mbx.Owner.Address + ">\r\n");
                foreach (string sHdr in new string[] { "To", "Cc", "Bcc" })
                {
                    EmailAddressType[] list = (sHdr == "To") ? msg.ToRecipients : (sHdr == "Cc" ? msg.CcRecipients : msg.BccRecipients);
                    if (list != null && list.Length > 0)
                        eml.Append(sHdr + ": " + string.Join(", ", list.Select(a => a.Name == null ? a.EmailAddress : "\"" + a.Name + "\" <" + a.EmailAddress + ">").ToArray()) + "\r\n");
                }
                eml.Append("Subject: " + msg.Subject + "\r\n");
                eml.Append("Date: " + DateTime.Now.ToString("r") + "\r\n");
                eml.Append("Message-ID: <" + Guid.NewGuid().ToString("N") + "@" + mbx.Server + ">\r\n");
                eml.Append("X-MAPI-Message-Class: " + msg.ItemClass + "\r\n");
                if (msg.IsReadReceiptRequestedSpecified && msg.IsReadReceiptRequested)
                    eml.Append("Disposition-Notification-To: " + mbx.Owner.Address + "\r\n");
                eml.Append("MIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n");
                eml.Append(msg.Body == null ? "" : msg.Body.Value);
                File.WriteAllText(Path.Combine(Setting("EwsStub.PickupDir"), Guid.NewGuid().ToString("N") + ".eml"), eml.ToString());
            }
            // One empty Success message answers the whole request. Real EWS returns one response
            // message per created item.
            return Answer<CreateItemResponseType>(new ItemInfoResponseMessageType());
        }
    }
}
