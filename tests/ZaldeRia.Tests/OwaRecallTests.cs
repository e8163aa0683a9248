namespace ZaldeRia.Tests
{
    using System;
    using System.IO;
    using Microsoft.Exchange.Data.Transport.Smtp;
    using Xunit;
    using ZaldeRia.EWS.EX07.SP1;
    using ZaldeRia.MsgRecall.OwaRecall;

    /// <summary>
    /// OwaRecallHlp as the page calls it, on a mailbox file served by the EWS stand-in, and the
    /// page's client scripts as CRes serves them.
    /// </summary>
    public class OwaRecallTests
    {
        private const int TAG_MBX_OWNER_DN = 268108034;

        private const string MAILBOX =
            "<Mailbox><Owner Name='Ann Owner' Address='ann@corp.example'/><OwnerDN>/o=Corp/ou=First/cn=Recipients/cn=ann</OwnerDN><Server>mail1</Server>" +
            "<Folders><StubFolder Id='F0' Name='Top' Distinguished='msgfolderroot'/><StubFolder Id='F1' Name='Sent Items' Parent='F0' Distinguished='sentitems'/>" +
            "<StubFolder Id='F2' Name='Inbox' Parent='F0' Distinguished='inbox'/><StubFolder Id='F3' Name='Drafts' Parent='F0' Distinguished='drafts'/></Folders><Messages>" +
            "<StubMessage Id='M1' Folder='F1'><Sent>2026-12-01T10:00:00Z</Sent><From Name='Ann Owner' Address='ann@corp.example'/><To><StubAddress Name='Bob' Address='bob@corp.example'/></To><Cc><StubAddress Address='cy@corp.example'/></Cc><Subject>Budget</Subject><Body>The numbers.</Body></StubMessage>" +
            "<StubMessage Id='M2' Folder='F1'><Sent>2026-12-02T10:00:00Z</Sent><From Address='ann@corp.example'/><Subject>No one</Subject></StubMessage>" +
            "<StubMessage Id='M3' Folder='F1' Class='IPM.Appointment'><Sent>2026-12-03T10:00:00Z</Sent><Subject>Meeting</Subject></StubMessage>" +
            "<StubMessage Id='M4' Folder='F2'><Sent>2026-12-04T10:00:00Z</Sent><From Address='eve@corp.example'/><To><StubAddress Address='ann@corp.example'/></To><Subject>Hi</Subject></StubMessage>" +
            "<StubMessage Id='M5' Folder='F3' Draft='true'><To><StubAddress Address='bob@corp.example'/></To><Subject>Draft</Subject></StubMessage>" +
            "<StubMessage Id='M6' Folder='F2'><To><StubAddress Address='ann@corp.example'/></To><Subject>Odd</Subject></StubMessage>" +
            "<StubMessage Id='M7' Folder='F2'><From Address='ann@corp.example'/><To><StubAddress Address='bob@corp.example'/></To><Subject>Unsent</Subject></StubMessage>" +
            "</Messages></Mailbox>";

        private string m_sPickup;
        private OwaRecallHlp m_hlp = new OwaRecallHlp(null, null);

        public OwaRecallTests()
        {
            string sDir = Path.Combine(Path.GetTempPath(), "zrowa_" + Path.GetRandomFileName());
            m_sPickup = Path.Combine(sDir, "Pickup");
            Directory.CreateDirectory(m_sPickup);
            File.WriteAllText(Path.Combine(sDir, "mailbox.xml"), MAILBOX);
            Environment.SetEnvironmentVariable("EwsStub.MailboxFile", Path.Combine(sDir, "mailbox.xml"));
            Environment.SetEnvironmentVariable("EwsStub.PickupDir", m_sPickup);
        }

        private ItemType Item(string sId)
        {
            return m_hlp.GetItemProps(sId, OwaRecallHlp.GetRcallFields(new UnindexedFieldURIType[] { UnindexedFieldURIType.itemSubject }),
                                      OwaRecallHlp.GetRecallProps(null), BodyTypeResponseType.Text);
        }

        [Fact]
        public void SentItemsGiveNameCountAndOwner()
        {
            BaseFolderType fld = m_hlp.GetFolderProps(OwaRecallHlp.MakeFolderId(DistinguishedFolderIdNameType.sentitems),
                new UnindexedFieldURIType[] { UnindexedFieldURIType.folderDisplayName, UnindexedFieldURIType.folderTotalCount }, new int[] { TAG_MBX_OWNER_DN });

            Assert.Equal("Sent Items", fld.DisplayName);
            Assert.Equal(3, fld.TotalCount);
            ExtendedPropertyType prop = Assert.Single(fld.ExtendedProperty);
            Assert.Equal(TAG_MBX_OWNER_DN, OwaRecallHlp.ConvertToMapiTag(prop.ExtendedFieldURI));
            string sDN = OwaRecallHlp.GetMailboxDN(prop);
            Assert.Equal("/o=Corp/ou=First/cn=Recipients/cn=ann", sDN);
            Assert.Equal("Ann Owner", m_hlp.GetUserAddress(sDN, true).Contact.DisplayName);

            // No mailbox, no folder: the page shows its no-access message.
            Environment.SetEnvironmentVariable("EwsStub.MailboxFile", "/nonexistent.xml");
            Assert.Null(m_hlp.GetFolderProps(OwaRecallHlp.MakeFolderId(DistinguishedFolderIdNameType.sentitems), new UnindexedFieldURIType[0], null));
        }

        [Fact]
        public void FoldersAndItemsPageByOffset()
        {
            BaseFolderType[] flds = m_hlp.GetSubFolders(OwaRecallHlp.MakeFolderId(DistinguishedFolderIdNameType.msgfolderroot));
            Assert.Equal(new string[] { "Sent Items", "Inbox", "Drafts" }, Array.ConvertAll(flds, f => f.DisplayName));

            ItemType[] items = m_hlp.GetItems(OwaRecallHlp.MakeFolderId("F1", null), 1, 1);
            Assert.Equal("No one", Assert.Single(items).Subject);
            Assert.Equal(2, m_hlp.GetItems(OwaRecallHlp.MakeFolderId("F1", null), 1, 50).Length);
        }

        [Fact]
        public void RcallValidateNamesEachFailure()
        {
            Assert.Equal(RcallRes.CannotGetItem, m_hlp.RcallValidate(Item("M99"), null));
            Assert.Equal(RcallRes.WrongItemType, m_hlp.RcallValidate(Item("M3"), null));
            Assert.Equal(RcallRes.ItemNotSent, m_hlp.RcallValidate(Item("M5"), null));
            Assert.Equal(RcallRes.BlankFrom, m_hlp.RcallValidate(Item("M6"), null));
            Assert.Equal(RcallRes.NoRecipients, m_hlp.RcallValidate(Item("M2"), null));
            Assert.Equal(RcallRes.InvalidItemProps, m_hlp.RcallValidate(Item("M7"), null));
            Assert.Equal(RcallRes.NotSender, m_hlp.RcallValidate(Item("M4"), null));
            Assert.Equal(RcallRes.Success, m_hlp.RcallValidate(Item("M1"), null));
        }

        [Fact]
        public void RecallMsgSendsTheRequest()
        {
            Assert.Equal(RcallRes.Success, m_hlp.RecallMsg("M1", true));
            string sEml = File.ReadAllText(Assert.Single(Directory.GetFiles(m_sPickup)));
            Assert.Contains("Subject: Recall: Budget\r\n", sEml);
            Assert.Contains("Disposition-Notification-To: ann@corp.example\r\n", sEml);
            Assert.EndsWith("\r\n\r\nAnn Owner would like to recall the message, \"Budget\".", sEml);

            // The agent takes it for a recall request to both recipients.
            Microsoft.Exchange.Data.Transport.MailItem mail = PickupFile.Parse(sEml);
            Assert.Equal("IPM.Note.ZaldeRia.Recall", mail.Message.MapiMessageClass);
            Assert.Equal(new string[] { "bob@corp.example", "cy@corp.example" }, mail.Recipients.ConvertAll(r => r.Address.ToString()).ToArray());

            File.Delete(Directory.GetFiles(m_sPickup)[0]);
            Assert.Equal(RcallRes.NotSender, m_hlp.RecallMsg("M4", false));
            Assert.Equal(RcallRes.Success, m_hlp.RecallMsg("M1", false));
            Assert.DoesNotContain("Disposition-Notification-To", File.ReadAllText(Assert.Single(Directory.GetFiles(m_sPickup))));
        }

        [Fact]
        public void NormalizedScriptDropsCommentsAndStartsFunctionsOnNewLines()
        {
            string sTop = CRes.GetTopBlock(true);

            Assert.StartsWith("\r\n<script type='text/javascript'>", sTop);
            Assert.DoesNotContain("//", sTop.Substring(0, sTop.Length - 20));
            foreach (string sFnc in new string[] { "DoOpenFolders()", "DoOpenMsg(sId)", "HoverIn(row)", "HoverOut(row)" })
                Assert.Contains("\r\nfunction " + sFnc + " {", sTop);

            // Plain text keeps the comments and line breaks.
            string sEnd = CRes.GetEndBlock(false);
            Assert.Contains("// Runs after the form", sEnd);
            Assert.Contains("OnClick('btnItemLast', function () { return DoShift(2); });\n", sEnd.Replace("\r\n", "\n"));
        }
    }
}
