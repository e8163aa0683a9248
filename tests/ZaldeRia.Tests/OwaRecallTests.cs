/*
 * Tests the recall helper end to end against a mailbox that the EWS layer reads from an XML file,
 * and the client script that the page resources produce. The constructor writes that mailbox to a
 * new temporary folder and points two process environment variables at it and at an empty pickup
 * folder. The helper reads through the EWS calls, and a recall it sends lands as a file in the
 * pickup folder, where the tests read it back.
 */
namespace ZaldeRia.Tests
{
    using System;
    using System.IO;
    using Xunit;
    using ZaldeRia.EWS.EX07.SP1;
    using ZaldeRia.MsgRecall.OwaRecall;

    /// <summary>
    /// OwaRecallHlp as the page calls it, on a mailbox file served by the EWS stand-in, and the
    /// page's client scripts as CRes serves them.
    /// </summary>
    public class OwaRecallTests
    {
        /// <summary>
        /// Each message is built to trip exactly one recall check: an appointment class, a draft,
        /// no From, no recipients, no sent time, another sender, and one complete message that
        /// passes.
        /// </summary>
        private const string MAILBOX =
            "<Mailbox><Owner Name='Ann Owner' Address='ann@corp.example'/><OwnerDN>/o=Corp/ou=First/cn=Recipients/cn=ann</OwnerDN><Server>mail1</Server>" +
            "<Folders><StubFolder Id='F0' Name='Top' Distinguished='msgfolderroot'/><StubFolder Id='F1' Name='Sent Items' Parent='F0' Distinguished='sentitems'/>" +
            "<StubFolder Id='F2' Name='Inbox' Parent='F0' Distinguished='inbox'/><StubFolder Id='F3' Name='Drafts' Parent='F0' Distinguished='drafts'/></Folders><Messages>" +
            "<StubMessage Id='M1' Folder='F1'><Sent>2026-12-01T10:00:00Z</Sent><From Name='Ann Owner' Address='ann@corp.example'/><To><StubAddress Name='Bob' Address='bob@corp.example'/></To><Cc><StubAddress Address='cy@corp.example'/></Cc><Bcc><StubAddress Address='dee@corp.example'/></Bcc><Subject>Budget</Subject><Body>The numbers.</Body></StubMessage>" +
            "<StubMessage Id='M2' Folder='F1'><Sent>2026-12-02T10:00:00Z</Sent><From Address='ann@corp.example'/><Subject>No one</Subject></StubMessage>" +
            "<StubMessage Id='M3' Folder='F1' Class='IPM.Appointment'><Sent>2026-12-03T10:00:00Z</Sent><Subject>Meeting</Subject></StubMessage>" +
            "<StubMessage Id='M4' Folder='F2'><Sent>2026-12-04T10:00:00Z</Sent><From Address='eve@corp.example'/><To><StubAddress Address='ann@corp.example'/></To><Subject>Hi</Subject></StubMessage>" +
            "<StubMessage Id='M5' Folder='F3' Draft='true'><To><StubAddress Address='bob@corp.example'/></To><Subject>Draft</Subject></StubMessage>" +
            "<StubMessage Id='M6' Folder='F2'><To><StubAddress Address='ann@corp.example'/></To><Subject>Odd</Subject></StubMessage>" +
            "<StubMessage Id='M7' Folder='F2'><From Address='ann@corp.example'/><To><StubAddress Address='bob@corp.example'/></To><Subject>Unsent</Subject></StubMessage>" +
            "</Messages></Mailbox>";

        private string m_sPickup;
        /// <summary>
        /// Both constructor arguments are null; every call below still reaches the mailbox through
        /// the environment variables.
        /// </summary>
        private OwaRecallHlp m_hlp = new OwaRecallHlp(null, null);

        public OwaRecallTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own random folder
            // and an empty pickup directory.
            string sDir = Path.Combine(Path.GetTempPath(), "zrowa_" + Path.GetRandomFileName());
            m_sPickup = Path.Combine(sDir, "Pickup");
            Directory.CreateDirectory(m_sPickup);
            File.WriteAllText(Path.Combine(sDir, "mailbox.xml"), MAILBOX);
            // Set after the file is written, so the EWS layer never sees a path to a missing file
            // unless a test sets one on purpose.
            Environment.SetEnvironmentVariable("EwsStub.MailboxFile", Path.Combine(sDir, "mailbox.xml"));
            Environment.SetEnvironmentVariable("EwsStub.PickupDir", m_sPickup);
        }

        private ItemType Item(string sId)
        {
            // Asks for the subject plus the recall properties with a plain-text body, which is the
            // field set RcallValidate checks; an unknown id gives a null item.
            return m_hlp.GetItemProps(sId, OwaRecallHlp.GetRcallFields(new UnindexedFieldURIType[] { UnindexedFieldURIType.itemSubject }),
                                      OwaRecallHlp.GetRecallProps(null), BodyTypeResponseType.Text);
        }

        [Fact]
        public void NoMailboxGivesNull()
        {
            // No mailbox file: EWS reports an error, or the call throws; either gives null.
            Environment.SetEnvironmentVariable("EwsStub.MailboxFile", "/nonexistent.xml");
            // The variable is changed only for this test; the next test's constructor sets it
            // again.
            Assert.Null(m_hlp.GetFolderProps(OwaRecallHlp.MakeFolderId(DistinguishedFolderIdNameType.sentitems), new UnindexedFieldURIType[0], null));
            Assert.Null(m_hlp.GetItems(OwaRecallHlp.MakeFolderId("F1", null), 0, 50));
            Assert.Equal(RcallRes.CannotGetItem, m_hlp.RecallMsg("M1", true));
        }

        [Fact]
        public void RcallValidateNamesEachFailure()
        {
            // M6 has neither a From nor a sent time and still gives BlankFrom, so the From check
            // must run before the sent-time check that stops M7.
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
        public void RecallMsgKeepsBccBlind()
        {
            // The refused recall must write nothing; Assert.Single below proves that only M1's
            // message reached the pickup folder.
            Assert.Equal(RcallRes.NotSender, m_hlp.RecallMsg("M4", false));
            Assert.Equal(RcallRes.Success, m_hlp.RecallMsg("M1", false));
            string sEml = File.ReadAllText(Assert.Single(Directory.GetFiles(m_sPickup)));
            Assert.DoesNotContain("Disposition-Notification-To", sEml);
            // Headers are expected in To, Cc, Bcc order with CRLF endings, and the display name is
            // quoted only when the recipient has one.
            Assert.Contains("\r\nTo: \"Bob\" <bob@corp.example>\r\nCc: cy@corp.example\r\nBcc: dee@corp.example\r\n", sEml);
        }

        [Fact]
        public void NormalizedScriptDropsCommentsAndStartsFunctionsOnNewLines()
        {
            string sTop = CRes.GetTopBlock(true);

            Assert.StartsWith("\r\n<script type='text/javascript'>", sTop);
            // The last 20 characters are left out of this check, so only the body before the
            // closing part must be free of "//".
            Assert.DoesNotContain("//", sTop.Substring(0, sTop.Length - 20));
            foreach (string sFnc in new string[] { "DoOpenFolders()", "DoOpenMsg(sId)", "HoverIn(row)", "HoverOut(row)" })
                Assert.Contains("\r\nfunction " + sFnc + " {", sTop);
        }
    }
}
