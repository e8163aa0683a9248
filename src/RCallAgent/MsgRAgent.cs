/*
 * Handles every message submitted to transport. It rereads the configuration if it changed, purges
 * old EmlDb rows now and then, and sends the message down one of three paths. A recall request
 * goes to DoRecall, and a message carrying the agent's signature property is a held message
 * returning from its deferral and goes to DoReturn. Any other message goes to DoRegular, which
 * records and defers it. The paths share EmlDb rows keyed by signature, with statuses DIFFERED,
 * RECALLED and DELIVERED. Each path holds a ticket on the signature while it reads and changes
 * them.
 */
using System;
using System.Data;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using RCallTypes;
using rcallwdbnet;
using ZaldeRia.Diagnostics;

namespace ZaldeRia.MsgRecall.Agents
{
    /// <summary>
    /// Holds each message of a processed sender for the configured delay. A recall request that
    /// arrives while the original is held marks it RECALLED, and the original is deleted when it
    /// comes back. A message's signature is its sender and subject; a recall request's is its
    /// sender and its subject without the "Recall: " prefix.
    /// </summary>
    public class MsgRAgent : RoutingAgent
    {
        private const Int32 TICKET_TIMEOUT = 60000;

        public MsgRAgent()
        {
            // Only the submitted-message event is handled; all work happens in its handler.
            OnSubmittedMessage += new SubmittedMessageEventHandler(this.OnSubmittedMessageHandler);
        }

        private void OnSubmittedMessageHandler(SubmittedMessageEventSource source, QueuedMessageEventArgs e)
        {
            MailItem mail = e.MailItem;

            try
            {
                // Refresh rereads only after the config file's stamp changed, so calling it for
                // every message is a file check.
                AH.m_Cfg.Refresh();
                AH.m_log.LogMessage(LogType.DEBUGDATA, "Begin OnSubmittedMessage()");
                AH.DumpMailInfo(mail);
                AH.DumpMessage(mail.Message);

                // The purge runs at most once per purge cycle and only when exclusive access is
                // granted; otherwise a later message tries again.
                if (DateTime.UtcNow > AH.m_tmPurge && AH.m_TicketAccess.EnterExclusive())
                {
                    try
                    {
                        // The next purge time is moved first, then rows older than MRECALL_DELAY
                        // minutes are removed.
                        AH.m_tmPurge = DateTime.UtcNow.AddMinutes(AH.MRECALL_PURGE_CYCLE);
                        EmlDb.Purge(DateTime.UtcNow.AddMinutes(-AH.MRECALL_DELAY));
                    }
                    finally
                    {
                        AH.m_TicketAccess.ExitExclusive();
                    }
                }

                string sClass = mail.Message.MapiMessageClass;
                // Recall requests are tested before the signature property, so a request is never
                // deferred as an ordinary message.
                if (string.Compare(sClass, rcalldefs.IPM_RECALL_REQUEST, true) == 0 ||
                    string.Compare(sClass, rcalldefs.IPM_DALNORIX_RECALL, true) == 0)
                {
                    DoRecall(source, mail);
                }
                else if (mail.Properties.ContainsKey(AH.AGENT_PROP_RECALLSIG))
                {
                    // Only DoRegular sets the signature property, just before a deferral, so its
                    // presence marks a held message coming back.
                    DoReturn(source, mail);
                }
                else
                {
                    DoRegular(source, mail);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the handler returns normally for this
                // message.
                AH.m_log.LogMessage(LogType.ERROR, "EXCEPTION!!");
                AH.m_log.LogMessage(LogType.ERROR, "  Message:  " + ex.Message);
                AH.m_log.LogMessage(LogType.ERROR, "  Source:   " + ex.Source);
            }
            finally
            {
                AH.m_log.LogMessage(LogType.DEBUGDATA, "Ready OnSubmittedMessage()");
            }
        }

        private static string Subject(MailItem mail)
        {
            // Trimming gives subjects that differ only in outer spaces the same signature; a null
            // subject counts as empty.
            return (mail.Message.Subject == null) ? "" : mail.Message.Subject.Trim();
        }

        /// <summary>
        /// One signature at a time: a recall request and its original never run side by side.
        /// </summary>
        private static void EnterTicket(string sSig, bool bHiPrio)
        {
            // On timeout the shared entry is released before the throw, which the handler catches
            // and logs.
            if (!AH.m_TicketAccess.EnterShared(sSig, bHiPrio, TICKET_TIMEOUT))
            {
                AH.m_TicketAccess.ExitShared();
                throw new Exception("FAILED: Timeout on waiting for " + sSig);
            }
        }

        /// <summary>
        /// First pass of an ordinary message: record it and hold it for the delay.
        /// </summary>
        private void DoRegular(SubmittedMessageEventSource source, MailItem mail)
        {
            string sSender = mail.FromAddress.ToString();
            string sSubject = Subject(mail);
            string sSig = sSender + sSubject;
            // A fresh id ties the deferred mail to its row.
            string sMapiId = Guid.NewGuid().ToString();
            int iDelay;
            bool bFallback;
            DataRow row;

            // An unprocessed sender is neither recorded nor deferred, and no ticket is taken.
            if (!AH.m_Cfg.IsProcessed(sSender))
            {
                AH.m_log.LogMessage(LogType.DEBUGDATA, "Sender not processed: " + sSender);
                return;
            }
            AH.m_Cfg.GetRule(mail, out iDelay, out bFallback);

            EnterTicket(sSig, false);
            try
            {
                // A message with the same signature that is still held, or recalled and not yet
                // back, keeps the row; an older row makes room for this one.
                if (EmlDb.GetRegular(sSig, out row) && row != null)
                {
                    // Returning here lets this second message go on at once, unrecorded and
                    // undeferred.
                    if ((int)row["EmlStatus"] == (int)EmlStatus.DIFFERED ||
                        ((int)row["EmlStatus"] == (int)EmlStatus.RECALLED && (DateTime)row["DeliveryTime"] > DateTime.UtcNow))
                        return;
                    // The old row is removed so that AddRegular can store this message under the
                    // same signature.
                    EmlDb.DeleteRegular(sSig);
                }

                // DeliveryTime is the end of the deferral, e.g. a delay of 60 gives now plus 60
                // seconds.
                if (EmlDb.AddRegular(sSig, sMapiId, mail.Message.MessageId ?? "", DateTime.UtcNow,
                                     DateTime.UtcNow.AddSeconds(iDelay), sSubject, (int)EmlStatus.DIFFERED))
                {
                    // The properties are set before Defer so the returning mail is routed to
                    // DoReturn; if AddRegular fails, the mail goes on without deferral.
                    mail.Properties[AH.AGENT_PROP_MAPIID] = sMapiId;
                    mail.Properties[AH.AGENT_PROP_RECALLSIG] = sSig;
                    source.Defer(TimeSpan.FromSeconds(iDelay));
                    AH.m_log.LogMessage(LogType.DEBUGDATA, "Deferred " + iDelay + "s: " + sSig);
                }
            }
            finally
            {
                AH.m_TicketAccess.ExitShared(sSig);
            }
        }

        /// <summary>
        /// A held message came back: deleted if it was recalled meanwhile, else delivered.
        /// </summary>
        private void DoReturn(SubmittedMessageEventSource source, MailItem mail)
        {
            string sSig = (string)mail.Properties[AH.AGENT_PROP_RECALLSIG];
            DataRow row;
            DataRowCollection rows;

            EnterTicket(sSig, false);
            try
            {
                if (EmlDb.GetRegular(sSig, out row) && row != null && (int)row["EmlStatus"] == (int)EmlStatus.RECALLED)
                {
                    // The recalled original is dropped from transport here.
                    source.Delete();

                    // A copy is saved only while archiving is on; otherwise the jobs get null for
                    // it.
                    string sArch = (AH.m_Cfg.ArchDir.Length > 0) ? AH.SaveMail2Disk(rcalldefs.CFGDAT_TEMPDIR, rcalldefs.CFGDAT_ARCNAME_PRFX, mail) : null;
                    string sLine = AH.MsgLogLine(mail, Subject(mail), RecallRes.Success, TransRes.Deleted);

                    if (EmlDb.GetLinkedRecalls(sSig, out rows))
                    {
                        foreach (DataRow rcall in rows)
                        {
                            // Only recalls that found the original held are still DIFFERED;
                            // record-only rows get no job here.
                            if ((int)rcall["RCallStatus"] == (int)RCallStatus.DIFFERED)
                            {
                                AH.CreateJob(WDBJobTypes.JOB_RECALL,
                                             (bool)rcall["RecallNotify"] ? WDBRNotifTypes.NOTIF_SUCCESS : WDBRNotifTypes.NOTIF_NONE,
                                             (string)rcall["EmlPath"], sArch, sLine);
                                // One job a recall: the row goes, the request file stays for the job.
                                EmlDb.DeleteRecall((string)rcall["MapiId"], false);
                            }
                        }
                    }
                }
                else
                {
                    // No row, or a row not RECALLED, lets the mail go on and marks the row
                    // delivered, so a later recall finds no held message.
                    EmlDb.ChangeStatus(sSig, (int)EmlStatus.DELIVERED);
                }
            }
            finally
            {
                AH.m_TicketAccess.ExitShared(sSig);
            }
        }

        /// <summary>
        /// A recall request: a held original is recalled and the request deleted; otherwise the
        /// fallback decides whether the request is delivered.
        /// </summary>
        private void DoRecall(SubmittedMessageEventSource source, MailItem mail)
        {
            string sSubject = Subject(mail);
            // The prefix is compared trimmed and ignoring case, so "Recall: Hi" gives "Hi", the
            // subject DoRegular stored for the original.
            if (sSubject.StartsWith(rcalldefs.IPM_RECALL_SBJ_PRFX.Trim(), StringComparison.OrdinalIgnoreCase))
                sSubject = sSubject.Substring(rcalldefs.IPM_RECALL_SBJ_PRFX.Trim().Length).Trim();

            string sSig = mail.FromAddress.ToString() + sSubject;
            // A read receipt request on the recall message is taken as the sender's wish to be
            // notified of the outcome.
            bool bNotify = (mail.Message.DispositionNotificationTo != null);
            RecallRes res = RecallRes.Failed;
            TransRes trans = TransRes.Deleted;
            string sOrigId = "";
            int iDelay;
            bool bFallback;
            DataRow row;

            AH.m_Cfg.GetRule(mail, out iDelay, out bFallback);

            EnterTicket(sSig, true);
            try
            {
                if (EmlDb.GetRegular(sSig, out row) && row != null)
                {
                    sOrigId = (string)row["MapiId"];
                    // Only a held original can be recalled; a failed ChangeStatus, a delivered
                    // original or no row at all leave the result Failed.
                    if ((int)row["EmlStatus"] == (int)EmlStatus.DIFFERED && EmlDb.ChangeStatus(sSig, (int)EmlStatus.RECALLED))
                        res = RecallRes.Success;
                    else if ((int)row["EmlStatus"] == (int)EmlStatus.RECALLED)
                        res = RecallRes.AlreadyRecalled;
                }

                // Fallback lets a failed request through to its recipients; an already recalled
                // one is deleted either way.
                if (res == RecallRes.Failed && bFallback)
                    trans = TransRes.Delivered;

                // The request is saved to disk only when a notification is wanted; otherwise the
                // row gets an empty path.
                string sRcallPath = bNotify ? AH.SaveMail2Disk(rcalldefs.CFGDAT_TEMPDIR, rcalldefs.CFGDAT_RECALL_FPRFX, mail) : "";
                // Success rows stay DIFFERED until DoReturn creates their job; all others are kept
                // as record only.
                EmlDb.AddRecall(Guid.NewGuid().ToString(), mail.Message.MessageId ?? "", sRcallPath ?? "", DateTime.UtcNow, DateTime.UtcNow,
                                sSubject, sOrigId, sSig, bNotify, (int)(res == RecallRes.Success ? RCallStatus.DIFFERED : RCallStatus.RECORD_ONLY));

                // A successful recall gets its job when the original comes back.
                if (res != RecallRes.Success)
                {
                    // With notification wanted, AlreadyRecalled gives NOTIF_SUCCESS and Failed
                    // gives NOTIF_FAILED; without it the job gets NOTIF_NONE.
                    WDBRNotifTypes notif = !bNotify ? WDBRNotifTypes.NOTIF_NONE :
                        (res == RecallRes.AlreadyRecalled ? WDBRNotifTypes.NOTIF_SUCCESS : WDBRNotifTypes.NOTIF_FAILED);
                    AH.CreateJob(WDBJobTypes.JOB_RECALL, notif, sRcallPath, null, AH.MsgLogLine(mail, sSubject, res, trans));
                }

                // Deletion comes last, after the row and any job are written.
                if (trans == TransRes.Deleted)
                    source.Delete();

                AH.m_log.LogMessage(LogType.DEBUGDATA, "Recall " + res + ", request " + trans + ": " + sSig);
            }
            finally
            {
                AH.m_TicketAccess.ExitShared(sSig);
            }
        }
    }
}
