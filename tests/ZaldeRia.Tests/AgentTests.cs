/*
 * Drives the recall routing agent the way the transport host does. Each test rewrites the agent's
 * configuration store, builds MailItems from header text and raises the submitted-message event.
 * It then checks the event source's DeferTime and Deleted, the EmlDb rows and the job files the
 * agent writes. All tests share one static agent, so each test writes the config it needs before
 * submitting. The agent sees a new config because WriteConfig moves the file's write time forward
 * on every call. Job checks take a snapshot of the jobs folder first and then expect exactly one
 * new file.
 */
namespace ZaldeRia.Tests
{
    using System;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Threading.Tasks;
    using Microsoft.Exchange.Data.Transport;
    using Microsoft.Exchange.Data.Transport.Routing;
    using Microsoft.Exchange.Data.Transport.Smtp;
    using RCall;
    using rcallwdbnet;
    using Xunit;
    using ZaldeRia.MsgRecall.Agents;

    /// <summary>
    /// The recall agent as the transport host drives it: factory, agent, MailItems from .eml text.
    /// Its store, database and job folders are beside RCallAgent.dll in the test folder; the
    /// configuration program's tests share that store, hence one collection.
    /// </summary>
    [Collection("store")]
    public class AgentTests
    {
        /// <summary>
        /// Ends in a slash so that sub-paths can be joined by plain concatenation.
        /// </summary>
        private static readonly string s_sDir = Path.GetDirectoryName(typeof(MsgRAgent).Assembly.Location) + "/";
        private static readonly RoutingAgent s_agent;
        /// <summary>
        /// Starts at the current time and gains one minute per write, so each config write carries
        /// a later stamp than the last, even when two writes fall in the same second.
        /// </summary>
        private static DateTime s_tmCfg = DateTime.UtcNow;

        static AgentTests()
        {
            // CreateDirectory leaves folders that already exist untouched, so a second run reuses
            // them.
            foreach (string sSub in new string[] { "config", "msgtrack", "works", "jobs" })
                Directory.CreateDirectory(s_sDir + sSub);
            // Removes the msgtrack file left by an earlier run before the agent is created.
            File.Delete(s_sDir + "msgtrack/msgtrack.sdf");
            // A config file must exist before the factory builds the agent.
            WriteConfig(rec => { });
            s_agent = new MsgRAgentFactory().CreateAgent(new SmtpServer());
        }

        /// <summary>
        /// Recreates wdbConfig.dat holding one config record. It has the default Delete_Time of 7,
        /// then the caller's changes.
        /// </summary>
        private static void WriteConfig(Action<WDBRec64> setup)
        {
            WDBFile64 wdb = new WDBFile64();
            WDBRec64 rec = new WDBRec64();
            // Deleting first and then creating leaves exactly one record, so settings from an
            // earlier test do not carry over.
            File.Delete(s_sDir + "config/wdbConfig.dat");
            wdb.Initialize(s_sDir + "config/wdbConfig.dat", WDBInitFlags.CREATE);
            rec.SetType(RCallIDs.Config_Rec);
            // Tests expect a DeferTime of 7 seconds from this value unless setup overrides it, as
            // EachRecallGivesOneJob does with 1.
            rec.set_PropDat(RCallIDs.Delete_Time, 7);
            setup(rec);
            wdb.Append(rec);
            wdb.Close();
            // Each write gets a newer time stamp, so the agent reads it again.
            s_tmCfg = s_tmCfg.AddMinutes(1);
            File.SetLastWriteTimeUtc(s_sDir + "config/wdbConfig.dat", s_tmCfg);
        }

        /// <summary>
        /// Builds one override-list item: the rule type, whether the rule's own delay applies, that
        /// delay in seconds, and one address pattern in its people collection.
        /// </summary>
        private static WDBRec64 Override(WdbOverTypes type, bool bUseDelay, int iDelay, string sPeople)
        {
            WDBRec64 rec = new WDBRec64();
            rec.SetType(RCallIDs.Overide_Item);
            rec.set_PropDat(WDBID.ID_UVR_TYPE, type);
            rec.set_PropDat(WDBID.ID_UVR_USE_DELAY, bUseDelay);
            rec.set_PropDat(WDBID.ID_UVR_DELAY, iDelay);
            ((IWDBCollection)rec.get_PropDat(WDBID.ID_UVR_FLD_PEOPLE)).Add(sPeople);
            return rec;
        }

        private static MailItem Eml(string sFrom, string sSubject, string sExtra = "")
        {
            // The blank line before "Body" ends the headers, so each header in sExtra must end
            // with its own CRLF.
            return PickupFile.Parse("From: " + sFrom + "\r\nTo: Bob <bob@corp.example>\r\nSubject: " + sSubject + "\r\n" + sExtra + "\r\nBody\r\n");
        }

        private static MailItem Recall(string sFrom, string sSubject, string sExtra = "")
        {
            // A recall request carries the original subject behind "Recall: " and the recall
            // message class; the tests match it to an original by sender and subject.
            return Eml(sFrom, "Recall: " + sSubject, "X-MAPI-Message-Class: IPM.Note.ZaldeRia.Recall\r\n" + sExtra);
        }

        private static SubmittedMessageEventSource Submit(MailItem mail)
        {
            SubmittedMessageEventSource source = new SubmittedMessageEventSource();
            // The agent's decision is read from the source afterwards: a DeferTime means the
            // message is held, and Deleted means it is dropped.
            s_agent.RaiseSubmittedMessage(source, new QueuedMessageEventArgs(mail));
            return source;
        }

        /// <summary>
        /// Fails unless exactly one job file appeared since the snapshot, then reads that file's
        /// job-description record.
        /// </summary>
        private static WDBRec64 LastJob(string[] before)
        {
            string[] jobs = Directory.GetFiles(s_sDir + "jobs");
            Assert.Equal(before.Length + 1, jobs.Length);
            WDBFile64 wdb = new WDBFile64();
            WDBRec64 rec = new WDBRec64();
            // The new file is the only path missing from the snapshot.
            wdb.Initialize(Array.Find(jobs, s => Array.IndexOf(before, s) < 0), 0);
            wdb.ReadFirst(rec, (WDBID)WDBRecTypes.JOBDESCR, 0);
            return rec;
        }

        [Fact]
        public void HeldMessageIsDeliveredWhenItComesBack()
        {
            WriteConfig(rec => { });
            MailItem mail = Eml("ann@corp.example", "Held 1");

            // The first submit holds the message for Delete_Time seconds. Submitting the same
            // MailItem again is the held message returning, and it is let through with no defer.
            Assert.Equal(TimeSpan.FromSeconds(7), Submit(mail).DeferTime);
            SubmittedMessageEventSource back = Submit(mail);
            Assert.False(back.Deleted);
            Assert.Null(back.DeferTime);

            DataRow row;
            // The key is the sender and subject joined with nothing between them.
            Assert.True(EmlDb.GetRegular("ann@corp.exampleHeld 1", out row));
            Assert.Equal((int)EmlStatus.DELIVERED, row["EmlStatus"]);
        }

        [Fact]
        public void RecallWhileHeldDeletesOriginalAndRequest()
        {
            WriteConfig(rec => rec.set_PropDat(RCallIDs.Arch_Enable, true));
            MailItem mail = Eml("ann@corp.example", "Held 2");
            string[] jobs = Directory.GetFiles(s_sDir + "jobs");

            Assert.NotNull(Submit(mail).DeferTime);
            // The recall arrives while the original is still held, and the request itself is
            // dropped.
            Assert.True(Submit(Recall("ann@corp.example", "Held 2", "Disposition-Notification-To: ann@corp.example\r\n")).Deleted);
            // When the held original comes back, it is now deleted instead of delivered.
            Assert.True(Submit(mail).Deleted);

            // The job: log line, archived copy of the original, and the notification asked for.
            WDBRec64 job = LastJob(jobs);
            // The log line ends with status 0, "Success", the subject, sender, recipient and
            // "Deleted".
            Assert.Matches(",0,\"Success\",\"Held 2\",\"ann@corp.example\",\"bob@corp.example\",\"Deleted\"$", (string)job.get_PropDat(WDBIDMY.JOB_RECALL_LOGLINE));
            Assert.Equal((int)WDBRNotifTypes.NOTIF_SUCCESS, job.get_PropDat(WDBIDMY.JOB_NOTIFYTYP));
            Assert.True(File.Exists((string)job.get_PropDat(WDBIDMY.JOB_RECALL_ARCH)));
            // Arch_Enable in this test's config is what produces the archived copy.
            Assert.EndsWith("archive\\", (string)job.get_PropDat(WDBIDMY.JOB_RECALL_ARCHDIR));

            // Asking again finds it recalled already.
            jobs = Directory.GetFiles(s_sDir + "jobs");
            // This second request has no Disposition-Notification-To header and is still dropped.
            Assert.True(Submit(Recall("ann@corp.example", "Held 2")).Deleted);
            Assert.Contains("\"AlreadyRecalled\"", (string)LastJob(jobs).get_PropDat(WDBIDMY.JOB_RECALL_LOGLINE));
        }

        [Fact]
        public void LateRecallFollowsFallback()
        {
            string[] jobs = Directory.GetFiles(s_sDir + "jobs");
            WriteConfig(rec => { });
            // No original titled "Gone 1" was ever held, so the request is dropped and its job
            // logs "Failed".
            Assert.True(Submit(Recall("ann@corp.example", "Gone 1")).Deleted);
            Assert.Contains("\"Failed\",\"Gone 1\",\"ann@corp.example\",\"bob@corp.example\",\"Deleted\"", (string)LastJob(jobs).get_PropDat(WDBIDMY.JOB_RECALL_LOGLINE));

            // With Overide_BoolRecall set, an unmatched recall passes through instead, neither
            // deferred nor deleted.
            WriteConfig(rec => rec.set_PropDat(RCallIDs.Overide_BoolRecall, true));
            SubmittedMessageEventSource source = Submit(Recall("ann@corp.example", "Gone 2"));
            Assert.False(source.Deleted);
            Assert.Null(source.DeferTime);
        }

        [Fact]
        public void OverrideBySenderChangesDelay()
        {
            WriteConfig(rec =>
            {
                // This rule has its delay flag off, so its 99 is ignored; the sales rule applies
                // 11 seconds.
                rec.AddNew(RCallIDs.Overide_List, Override(WdbOverTypes.WOV_BYSENDER, false, 99, "ceo@corp.example"));
                rec.AddNew(RCallIDs.Overide_List, Override(WdbOverTypes.WOV_BYSENDER, true, 11, "*@sales.example"));
            });

            // "SALES" in capitals still matches "*@sales.example", so pattern matching ignores
            // case.
            Assert.Equal(TimeSpan.FromSeconds(11), Submit(Eml("joe@SALES.example", "Ovr 1")).DeferTime);
            // A rule whose "use delay" flag is off keeps the default delay.
            Assert.Equal(TimeSpan.FromSeconds(7), Submit(Eml("ceo@corp.example", "Ovr 2")).DeferTime);
            // No rule matches this sender, so the default of 7 applies.
            Assert.Equal(TimeSpan.FromSeconds(7), Submit(Eml("ann@corp.example", "Ovr 3")).DeferTime);
        }

        [Fact]
        public void OnlyTheseUsersAreHeld()
        {
            WriteConfig(rec =>
            {
                // Users_These limits holding to senders that match Users_List.
                rec.set_PropDat(RCallIDs.Users_These, true);
                ((IWDBCollection)rec.get_PropDat(RCallIDs.Users_List)).Add("*@*.corp.example");
            });

            // "*@*.corp.example" needs a subdomain: hq.corp.example matches, while the bare
            // corp.example sender below passes unheld and undeleted.
            Assert.NotNull(Submit(Eml("ann@hq.corp.example", "Usr 1")).DeferTime);
            SubmittedMessageEventSource source = Submit(Eml("ann@corp.example", "Usr 2"));
            Assert.Null(source.DeferTime);
            Assert.False(source.Deleted);
        }

        [Fact]
        public void EmlDbKeysAreUpperCasedAndClipped()
        {
            DataRow row;
            // 300 characters, longer than the 255 the table keeps.
            string sSig = new string('s', 300);

            Assert.True(EmlDb.AddRegular(sSig, "id", "", DateTime.UtcNow, DateTime.UtcNow, "Subj", 1));
            // The lookup with the upper-cased key finds the row, and the stored key is upper-cased
            // and cut to 255 characters.
            Assert.True(EmlDb.GetRegular(sSig.ToUpper(), out row));
            Assert.Equal(new string('S', 255), row["RecallSig"]);
            // The same key again is refused.
            Assert.False(EmlDb.AddRegular(sSig, "id", "", DateTime.UtcNow, DateTime.UtcNow, "Subj", 1));
        }

        [Fact]
        public void EachRecallGivesOneJob()
        {
            // A delay of 1 second lets the loop wait out each hold quickly.
            WriteConfig(rec => rec.set_PropDat(RCallIDs.Delete_Time, 1));
            string[] jobs = Directory.GetFiles(s_sDir + "jobs");

            for (int i = 0; i < 2; i++)
            {
                // Both rounds use the same sender and subject; the final count expects one job per
                // round, so the second recall is not merged with the first.
                MailItem mail = Eml("ann@corp.example", "Board minutes");
                Assert.NotNull(Submit(mail).DeferTime);
                Assert.True(Submit(Recall("ann@corp.example", "Board minutes")).Deleted);
                // 1.1 seconds outlasts the 1-second hold before the original is submitted again.
                System.Threading.Thread.Sleep(1100);
                Assert.True(Submit(mail).Deleted);
            }
            Assert.Equal(jobs.Length + 2, Directory.GetFiles(s_sDir + "jobs").Length);
        }

        [Fact]
        public void ResendWhileRecalledLeavesOriginalDeleted()
        {
            WriteConfig(rec => { });
            MailItem mail = Eml("ann@corp.example", "WRONG figures");

            Assert.NotNull(Submit(mail).DeferTime);
            Assert.True(Submit(Recall("ann@corp.example", "WRONG figures")).Deleted);
            // A resend with the same subject after the recall; its own outcome is not checked.
            Submit(Eml("ann@corp.example", "WRONG figures"));
            Assert.True(Submit(mail).Deleted);
        }

        [Fact]
        public void AgentPurgesOldRows()
        {
            DataRow row;
            // The "old" row's first time is two hours back; the "new" row is current.
            Assert.True(EmlDb.AddRegular("old", "1", "", DateTime.UtcNow.AddHours(-2), DateTime.UtcNow, "", 1));
            Assert.True(EmlDb.AddRegular("new", "2", "", DateTime.UtcNow, DateTime.UtcNow, "", 1));

            // Putting the purge time a minute in the past makes the next submission run the purge,
            // which then sets the next purge time in the future.
            AH.m_tmPurge = DateTime.UtcNow.AddMinutes(-1);
            WriteConfig(rec => { });
            Submit(Eml("ann@corp.example", "Purge 1"));
            Assert.True(AH.m_tmPurge > DateTime.UtcNow);
            Assert.True(EmlDb.GetRegular("old", out row));
            // For a missing key, GetRegular still returns true and gives a null row.
            Assert.Null(row);
            Assert.True(EmlDb.GetRegular("new", out row));
            Assert.NotNull(row);
        }

        [Fact]
        public void MissingFolderOrSourceGivesNoName()
        {
            // Only a taken name leads to the next suffix; a missing folder or source ends the search.
            Assert.True(Task.Run(() => Assert.Null(AH.GetUniqueEmlFile("none\\", "t_", "eml"))).Wait(5000));
            // Run with a 5-second limit, so a search that never ends fails the test instead of
            // hanging it.
            Assert.True(Task.Run(() => Assert.Null(AH.CopyToUniqueFile(s_sDir + "none.dat", "jobs\\", "t_", "dat", true))).Wait(5000));
        }

        [Fact]
        public void TicketSyncTakesAllOrNone()
        {
            TicketSync sync = new TicketSync();

            // Enter takes a set of names all or nothing. "B" clashes with the held "b" regardless
            // of case, so "c" is not taken either and can be entered alone next.
            Assert.True(sync.Enter(new string[] { "a", "b" }, true, 100));
            Assert.False(sync.Enter(new string[] { "B", "c" }, true, 100));
            Assert.True(sync.Enter("c", true, 100));
            // Exit reports false when a name was not held, yet the following Enter of "B" and "a"
            // succeeds, so "a" and "b" were still released.
            Assert.False(sync.Exit(new string[] { "a", "b", "x" }));
            Assert.True(sync.Enter(new string[] { "B", "a" }, true, 100));
        }
    }
}
