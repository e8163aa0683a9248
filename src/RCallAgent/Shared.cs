/*
 * Provides the locking and file helpers used across the recall agent. TicketSync lets a caller
 * hold a set of case-insensitive string tickets all at once, parking blocked callers on one of two
 * RegisterEvent gates, one for high and one for low priority. ShareAccess is a reader/writer gate
 * built on a counting EventPlus, and TicketAccess combines the two so that ticket holders also
 * count as shared users, whom an exclusive entrant waits out. The static AH class owns the
 * process-wide log, database pool, config and TicketAccess instance, and its file helpers build
 * names in subfolders of the agent assembly's folder. CreateJob chains these helpers: it writes a
 * job record to a unique temp file, then moves it under a unique name into the jobs folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;


namespace ZaldeRia.MsgRecall.Agents
{
    using Microsoft.Exchange.Data.Transport;
    using Microsoft.Exchange.Data.Transport.Email;
    using Microsoft.Exchange.Data.Transport.Smtp;
	using System.IO;

	using ZaldeRia.Diagnostics;
	using RCallTypes;

	/////////////////////////////////////////////////////////
	//// SYNCHRONIZATION
	class RegisterEvent
	{
		/// <summary>
		/// The event starts signaled and is reset only when RegisterWait raises the count from zero
		/// to one, so Set opens the gate for every registered waiter and it stays open until a new
		/// first registrant closes it.
		/// </summary>
		public RegisterEvent()
		{
			m_Event = new System.Threading.ManualResetEvent(true);
		}

		~RegisterEvent()
		{
			Close();
		}

		public void Close()
		{
			if (m_Event != null)
				m_Event.Close();
		}

		/// <summary>
		/// RegisterWait must be called before WaitOne. The count tracks callers between
		/// RegisterWait and UnRegisterWait, and the result is the Reset outcome for the first
		/// registrant and true for the others.
		/// </summary>
		public bool RegisterWait()
		{
			bool bRes = false;

			lock (m_lock)
			{
				m_iCounter++;
				if (1 == m_iCounter)
				{
					bRes = m_Event.Reset();
				}
				else
				{
					bRes = true;
				}
			}

			return bRes;
		}

		/// <summary>
		/// Returns false when nothing is registered, which leaves the count at zero instead of
		/// going negative.
		/// </summary>
		public bool UnRegisterWait()
		{
			bool bRes = false;

			lock (m_lock)
			{
				if (m_iCounter > 0)
				{
					m_iCounter--;

					bRes = true;
				}
			}


			return bRes;
		}

		/// <summary>
		/// Signals only while someone is registered; with a zero count it leaves the event alone
		/// and reports success.
		/// </summary>
		public bool Set()
		{
			bool bRes = false;

			lock (m_lock)
			{
				if (m_iCounter > 0)
				{
					bRes = m_Event.Set();
				}
				else
				{
					bRes = true;
				}
			}

			return bRes;
		}

		/// <summary>
		/// Returns false on timeout. The gate is not reset here, so every waiter released by one
		/// Set sees it open.
		/// </summary>
		public bool WaitOne(Int32 iTimeout)
		{
			return m_Event.WaitOne(iTimeout);
		}

		private Int32 m_iCounter;
		System.Threading.ManualResetEvent m_Event;
		private Object m_lock = new Object();
	}

	/// <summary>
	/// Held tickets are kept upper-cased in a list, so "abc" and "ABC" count as the same ticket,
	/// which stays held from Enter until the matching Exit.
	/// </summary>
	class TicketSync
	{
		public TicketSync()
		{
		}

		~TicketSync()
		{
			Close();
		}

		public void Close()
		{
			m_sTicketList.Clear();

			m_LowPriority.Close();
			m_HighPriority.Close();
		}

		public bool Enter(string sTicket, bool bHiPrio, Int32 iTimeout)
		{
			string[] arrStr = new string[1];
			arrStr[0] = sTicket;

			return Enter(arrStr, bHiPrio, iTimeout);
		}

		public bool Exit(string sTicket)
		{
			string[] arrStr = new string[1];
			arrStr[0] = sTicket;

			return Exit(arrStr);
		}

		/// <summary>
		/// Takes every ticket or none. If any ticket is held, the caller registers on its priority
		/// gate, waits up to iTimeout ms outside the list lock, and starts over when the gate was
		/// signaled. Returns true once all tickets are added, and false when a wait times out or
		/// throws. Example: while "A" is held, a request for {"a","B"} waits, is woken by
		/// Exit("A"), retries and adds both.
		/// </summary>
		public bool Enter(string[] sTickets, bool bHiPrio, Int32 iTimeout)
		{
			bool bNoStop = false;
			bool bLocked = false;
			bool bWait = false;
			bool bReg = false;

			do
			{
				lock (m_lockList)
				{
					bLocked = false;
					foreach (string s in sTickets)
					{
						if (true == m_sTicketList.Contains(s.ToUpper()))
						{
							bLocked = true;
							break;
						}
					}

					if (false == bLocked)
					{
						foreach (string s in sTickets)
						{
							AH.m_log.LogMessage(LogType.DEBUGDATA, "Adding Lock Ticket:  " + s);

							m_sTicketList.Add(s.ToUpper());
						}
						bNoStop = true;
					}
					else
					{
						// Registration happens inside the list lock. Otherwise an Exit could Set
						// the gate between the check and the registration, find no waiter, and the
						// wakeup would be lost.
						if (bHiPrio)
						{
							m_HighPriority.RegisterWait();
						}
						else
						{
							m_LowPriority.RegisterWait();
						}
						bReg = true;
					}
				}

				try
				{
					bWait = false;
					if (bLocked)
					{
						AH.m_log.LogMessage(LogType.DEBUGDATA, "Start Wait:          " + sTickets[0]);

						if (bHiPrio)
						{
							bWait = m_HighPriority.WaitOne(iTimeout);
							// bReg is cleared before UnRegisterWait, so the finally block
							// unregisters only when WaitOne threw before reaching this point.
							bReg = false;
							m_HighPriority.UnRegisterWait();
						}
						else
						{
							bWait = m_LowPriority.WaitOne(iTimeout);
							bReg = false;
							m_LowPriority.UnRegisterWait();

							// After waking, low-priority callers pause 500 ms before retrying,
							// which gives high-priority callers woken by the same Exit the first
							// try at the tickets.
							System.Threading.Thread.Sleep(500);
						}

						AH.m_log.LogMessage(LogType.DEBUGDATA, "End Wait:            " + sTickets[0]);
					}
				}
				catch (Exception e)
				{
					AH.m_log.LogMessage(LogType.ERROR, "EXCEPTION!!");
					AH.m_log.LogMessage(LogType.ERROR, "  Message:  " + e.Message);
					AH.m_log.LogMessage(LogType.ERROR, "  Source:   " + e.Source);
				}
				finally
				{
					if (bReg)
					{
						if (bHiPrio)
						{
							m_HighPriority.UnRegisterWait();
						}
						else
						{
							m_LowPriority.UnRegisterWait();
						}
					}
				}
			}
			while (bWait);

			// True only from the pass that added the tickets.
			return bNoStop;
		}

		/// <summary>
		/// Removes each listed ticket that is held and returns true only if every one was held.
		/// When at least one was removed, both gates are signaled inside the list lock so that
		/// waiters of either priority retry.
		/// </summary>
		public bool Exit(string[] sTickets)
		{
			bool bFullExit = false;
			bool bSetEvent = false;

			lock (m_lockList)
			{
				bFullExit = true;

				foreach (string s in sTickets)
				{
					string sTemp = s.ToUpper();

					if (true == m_sTicketList.Contains(sTemp))
					{
						AH.m_log.LogMessage(LogType.DEBUGDATA, "Freeing Lock Ticket: " + s);

						m_sTicketList.Remove(sTemp);

						bSetEvent = true;
					}
					else
					{
						bFullExit = false;
					}
				}

				if (true == bSetEvent)
				{
					m_HighPriority.Set();
					m_LowPriority.Set();
				}
			}

			return bFullExit;
		}

		private RegisterEvent m_LowPriority = new RegisterEvent();
		private RegisterEvent m_HighPriority = new RegisterEvent();
		private Object m_lockList = new Object();
		private List<string> m_sTicketList = new List<string>();
	}

	/// <summary>
	/// A counting event in which Set raises the count, Reset lowers it, and the handle changes only
	/// on the steps from 0 to 1 and from 1 to 0. With bInvert false the handle is signaled while
	/// the count is above zero; with bInvert true it starts signaled and is signaled only at zero.
	/// Example with bInvert true: after Set, Set the count is 2 and the handle is unsignaled; Reset
	/// to 1 keeps it unsignaled, and Reset to 0 signals it.
	/// </summary>
	class EventPlus
	{
		public EventPlus(bool bInvert)
		{
			m_Event = new System.Threading.ManualResetEvent(bInvert);
			m_bInvert = bInvert;
			m_iCounter = 0;
		}

		~EventPlus()
		{
			Close();
		}

		public void Close()
		{
			if (m_Event != null)
				m_Event.Close();
		}

		/// <summary>
		/// Exposed so that callers can wait for the handle's signaled state without touching the
		/// count.
		/// </summary>
		public System.Threading.WaitHandle Event()
		{
			return m_Event;
		}

		public bool Set()
		{
			bool bRes = true;

			lock (m_lock)
			{
				if (0 == m_iCounter)
				{
					if (m_bInvert)
					{
						bRes = m_Event.Reset();
					}
					else
					{
						bRes = m_Event.Set();
					}
				}

				m_iCounter++;
			}

			return bRes;
		}

		public bool Reset()
		{
			bool bRes = true;

			lock (m_lock)
			{
				if (1 == m_iCounter)
				{
					if (m_bInvert)
					{
						bRes = m_Event.Set();
					}
					else
					{
						bRes = m_Event.Reset();
					}
				}

				// Lowered whether or not the handle changed, so each Reset pairs with an earlier
				// Set.
				m_iCounter--;
			}

			return bRes;
		}

		private System.Threading.ManualResetEvent m_Event;
		private Int32 m_iCounter;
		private bool m_bInvert;
		private Object m_lock = new Object();
	}

	/// <summary>
	/// A reader/writer gate. m_Shared is signaled while no exclusive entry is pending or held, and
	/// m_AccessEvt counts shared holders, with its handle signaled only when that count is zero.
	/// </summary>
	class ShareAccess
	{
		public ShareAccess()
		{
			m_Shared = new System.Threading.ManualResetEvent(true);
			m_AccessEvt = new EventPlus(true);
		}

		~ShareAccess()
		{
			Close();
		}

		public void Close()
		{
			if (m_Shared != null)
				m_Shared.Close();
			if (m_AccessEvt != null)
				m_AccessEvt.Close();
		}

		/// <summary>
		/// Waits until no exclusive entrant is pending, then counts itself in. Returns false only
		/// after a logged exception, including a failed Set.
		/// </summary>
		public bool EnterShared()
		{
			bool bRes = false;

			try
			{
				while (!bRes)
				{
					m_Shared.WaitOne();

					if (!m_AccessEvt.Set())
						throw new Exception("FAILED: m_AccessEvt.Set()");

					// The zero-timeout recheck comes after counting in. An exclusive entrant that
					// resets m_Shared after the count went up will wait for it, and one that reset
					// it before makes this caller take the count back and wait again.
					if (m_Shared.WaitOne(0))
					{
						bRes = true;
					}
					else
					{
						m_AccessEvt.Reset();
					}
				}
			}
			catch (Exception e)
			{
				AH.m_log.LogMessage(LogType.ERROR, "EXCEPTION!!");
				AH.m_log.LogMessage(LogType.ERROR, "  Message:  " + e.Message);
				AH.m_log.LogMessage(LogType.ERROR, "  Source:   " + e.Source);
			}

			return bRes;
		}

		/// <summary>
		/// Pairs with a successful EnterShared. Bringing the count to zero signals the handle that
		/// EnterExclusive waits on.
		/// </summary>
		public bool ExitShared()
		{
			return m_AccessEvt.Reset();
		}

		/// <summary>
		/// The monitor queues exclusive entrants one at a time. Resetting m_Shared stops new shared
		/// entries, and the wait on m_AccessEvt lasts until the existing shared holders leave. On
		/// success the monitor stays held, so ExitExclusive has to run on the same thread, because
		/// Monitor.Exit throws when the calling thread does not own the lock.
		/// </summary>
		public bool EnterExclusive()
		{
			bool bRes = false;
			bool bLocked = false;
			bool bReset = false;

			try
			{
				System.Threading.Monitor.Enter(m_lock);
				bLocked = true;

				if (!m_Shared.Reset())
					throw new Exception("FAILED: m_Shared.Reset()");

				bReset = true;
				m_AccessEvt.Event().WaitOne();

				bRes = true;
			}
			catch (Exception e)
			{
				AH.m_log.LogMessage(LogType.ERROR, "EXCEPTION!!");
				AH.m_log.LogMessage(LogType.ERROR, "  Message:  " + e.Message);
				AH.m_log.LogMessage(LogType.ERROR, "  Source:   " + e.Source);
			}
			finally
			{
				// On failure, whatever was taken is given back: the monitor is released and
				// m_Shared is signaled again so that shared entries are not left blocked.
				if (!bRes)
				{
					if (bLocked)
					{
						System.Threading.Monitor.Exit(m_lock);
					}

					if (bReset)
					{
						m_Shared.Set();
					}
				}
			}

			return bRes;
		}

		/// <summary>
		/// Reopens shared entry before releasing the monitor that the next exclusive entrant queues
		/// on.
		/// </summary>
		public bool ExitExclusive()
		{
			m_Shared.Set();
			System.Threading.Monitor.Exit(m_lock);

			return true;
		}

		private EventPlus m_AccessEvt;
		private System.Threading.ManualResetEvent m_Shared;
		private Object m_lock = new Object();
	}

	/// <summary>
	/// Ticket entries here also take a shared count, so EnterExclusive waits until every ticket
	/// holder that came through EnterShared has left; the ticketless overloads take only the shared
	/// count.
	/// </summary>
	class TicketAccess
	{
		public TicketAccess()
		{
		}

		~TicketAccess()
		{
			Close();
		}

		public void Close()
		{
			m_ticketSync.Close();
			m_shareAccess.Close();
		}

		public bool EnterShared(string sTicket, bool bHiPrio, Int32 iTimeout)
		{
			string[] arrStr = new string[1];
			arrStr[0] = sTicket;

			return EnterShared(arrStr, bHiPrio, iTimeout);
		}

		public bool ExitShared(string sTicket)
		{
			string[] arrStr = new string[1];
			arrStr[0] = sTicket;

			return ExitShared(arrStr);

		}

		public bool EnterShared(string[] sTicket, bool bHiPrio, Int32 iTimeout)
		{
			// Shared access comes first, and because of && the tickets are requested only when it
			// succeeds. Any wait for tickets therefore happens while counted as shared.
			return (m_shareAccess.EnterShared() && m_ticketSync.Enter(sTicket, bHiPrio, iTimeout));
		}

		public bool ExitShared(string[] sTicket)
		{
			// Releases in the reverse order of EnterShared: first the tickets, then the shared
			// count.
			return (m_ticketSync.Exit(sTicket) && m_shareAccess.ExitShared());
		}

		public bool EnterShared()
		{
			return m_shareAccess.EnterShared();
		}

		public bool ExitShared()
		{
			return m_shareAccess.ExitShared();
		}

		public bool EnterExclusive()
		{
			return m_shareAccess.EnterExclusive();
		}

		public bool ExitExclusive()
		{
			return m_shareAccess.ExitExclusive();
		}

		private TicketSync m_ticketSync = new TicketSync();
		private ShareAccess m_shareAccess = new ShareAccess();
	}


	/// <summary>
	/// Static fields are initialized in textual order when AH is first used, so m_log exists before
	/// the pool, TicketAccess and config objects are built. Every caller in the process shares
	/// them.
	/// </summary>
	static class AH
	{
		public const Int32 MRECALL_DB_SHORTSTR = 256;
		public const Int32 MRECALL_DB_LONGSTR = 1024;

		public const string AGENT_PROP_MAPIID = "ZaldeRia.MsgRecall.WdevID";
		public const string AGENT_PROP_RECALLSIG = "ZaldeRia.MsgRecall.WdevSIG";

		public const Int32 MRECALL_PURGE_CYCLE = 60;
		/// <summary>
		/// With a cycle of 60 this is 1 * 60 / 2 = 30. Integer division drops the half for an odd
		/// cycle, so 61 would also give 30.
		/// </summary>
		public const Int32 MRECALL_DELAY = (1 * MRECALL_PURGE_CYCLE / 2);  // Ha solo minuti

		public static LogHelper m_log = new LogHelper(ModuleFileName(),true,false);
		public static SQLCePool m_dbPool = new SQLCePool(ModuleFileName(), true, "");
		public static TicketAccess m_TicketAccess = new TicketAccess();
		public static Object m_lockUnique = new Object();
		/// <summary>
		/// Set once at type initialization to the current UTC time plus MRECALL_PURGE_CYCLE
		/// minutes.
		/// </summary>
		public static DateTime m_tmPurge = DateTime.UtcNow.AddMinutes(MRECALL_PURGE_CYCLE);
		public static ConfigWdb m_Cfg = new ConfigWdb(ModuleFileName(), true);

		/// <summary>
		/// Writes the envelope fields, every message property, and each recipient with its own
		/// properties to the debug log; it only reads the mail.
		/// </summary>
		public static void DumpMailInfo(MailItem mail)
		{
			AH.m_log.LogMessage(LogType.DEBUGDATA, "");
			AH.m_log.LogMessage(LogType.DEBUGDATA, "===== MailItem Properties =====");
			AH.m_log.LogMessage(LogType.DEBUGDATA, "DateTimeReceived      = " + mail.DateTimeReceived);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "DeliveryPriority      = " + mail.DeliveryPriority);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "DsnFormatRequested    = " + mail.DsnFormatRequested);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "EnvelopeId            = " + mail.EnvelopeId);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "FromAddress           = " + mail.FromAddress);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "InboundDeliveryMethod = " + mail.InboundDeliveryMethod);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "MimeStreamLength      = " + mail.MimeStreamLength);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "OriginalAuthenticator = " + mail.OriginalAuthenticator);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "OriginatingDomain     = " + mail.OriginatingDomain);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "");

			AH.m_log.LogMessage(LogType.DEBUGDATA, "Message Prop Total    = " + mail.Properties.Count);
			foreach (string sProp in mail.Properties.Keys)
			{
				AH.m_log.LogMessage(LogType.DEBUGDATA, sProp + " = " + mail.Properties[sProp]);
			}
			AH.m_log.LogMessage(LogType.DEBUGDATA, "");

			AH.m_log.LogMessage(LogType.DEBUGDATA, "Recipient Total       = " + mail.Recipients.Count);
			foreach (EnvelopeRecipient rcp in mail.Recipients)
			{
				AH.m_log.LogMessage(LogType.DEBUGDATA, "");
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Recipient                 = " + rcp.Address.ToString());
				AH.m_log.LogMessage(LogType.DEBUGDATA, "OutboundDeliveryMethod    = " + rcp.OutboundDeliveryMethod);
				AH.m_log.LogMessage(LogType.DEBUGDATA, "OriginalRecipient         = " + rcp.OriginalRecipient);
				AH.m_log.LogMessage(LogType.DEBUGDATA, "RequestedReports          = " + rcp.RequestedReports);

				AH.m_log.LogMessage(LogType.DEBUGDATA, "Rcp Prop Total            = " + rcp.Properties.Count);
				foreach (string sProp in rcp.Properties.Keys)
				{
					AH.m_log.LogMessage(LogType.DEBUGDATA, sProp + " = " + rcp.Properties[sProp]);
				}
			}
		}

		public static void DumpMessage(EmailMessage mail)
		{
			AH.m_log.LogMessage(LogType.DEBUGDATA, "");
			AH.m_log.LogMessage(LogType.DEBUGDATA, "===== MailItem.Email Properties =====");
			// The notification address members are read only when DispositionNotificationTo is
			// set.
			if (null == mail.DispositionNotificationTo)
			{
				AH.m_log.LogMessage(LogType.DEBUGDATA, "No Disposition Notification");
			}
			else
			{
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Disp. Notif. Name        = " + mail.DispositionNotificationTo.DisplayName);
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Disp. Notif. Native Addr = " + mail.DispositionNotificationTo.NativeAddress);
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Disp. Notif. Addr Type   = " + mail.DispositionNotificationTo.NativeAddressType);
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Disp. Notif. SMTP Addr   = " + mail.DispositionNotificationTo.SmtpAddress);
			}
			AH.m_log.LogMessage(LogType.DEBUGDATA, "Expiry         = " + mail.Expires.ToString());
			AH.m_log.LogMessage(LogType.DEBUGDATA, "Is IPM         = " + mail.IsInterpersonalMessage);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "Is Opaque      = " + mail.IsOpaqueMessage);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "Is System Msg  = " + mail.IsSystemMessage);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "Message Class  = " + mail.MapiMessageClass);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "Message Id     = " + mail.MessageId);
			AH.m_log.LogMessage(LogType.DEBUGDATA, "Message Security Type  = " + mail.MessageSecurityType.ToString());
		}

		/// <summary>
		/// Makes a value fit inside one double-quoted CSV field. CRLF is replaced first so that the
		/// pair becomes one space instead of two; then lone CR, LF and tab become spaces, and
		/// double quotes become single quotes. Example: `  a&lt;CR&gt;&lt;LF&gt;b&lt;TAB&gt;"c" `
		/// becomes `a b 'c'`. A null value throws in Trim.
		/// </summary>
		public static string NormalizeLogField(string sValue)
		{
			string sNrml = sValue.Trim();

			sNrml = sNrml.Replace("\r\n", " ");
			sNrml = sNrml.Replace('\r', ' ');
			sNrml = sNrml.Replace('\n', ' ');
			sNrml = sNrml.Replace('\t', ' ');
			sNrml = sNrml.Replace('\"', '\'');

			return sNrml;
		}

		/// <summary>
		/// Builds the parts of a log line that go before and after the subject. The start is the
		/// local short date, the local short time, the numeric value of res and its quoted name.
		/// The end is the quoted sender, all recipients joined by ", " in one quoted field, and the
		/// quoted trans name. On an exception both outputs stay null and the result is false.
		/// </summary>
		public static bool MsgLogEnds(MailItem mail, RecallRes res, TransRes trans, out string sStart, out string sEnd)
		{
			bool bRes = false;
			StringBuilder sStartLine = new StringBuilder();
			StringBuilder sEndLine = new StringBuilder();
			StringBuilder sDest = new StringBuilder();
			DateTime dtNow = DateTime.Now;
			bool bFirst = true;

			sStart = null;
			sEnd = null;

			try
			{
				// Build destination string
				foreach (EnvelopeRecipient rcp in mail.Recipients)
				{
					if (bFirst)
					{
						bFirst = false;
					}
					else
					{
						sDest.Append(", ");
					}
					sDest.Append(rcp.Address.ToString());
				}

				sStartLine.Append(dtNow.ToShortDateString() + ",");
				sStartLine.Append(dtNow.ToShortTimeString() + ",");
				sStartLine.Append(((int)res).ToString() + ",");
				sStartLine.Append("\"" + res.ToString() + "\"");

				sEndLine.Append("\"" + NormalizeLogField(mail.FromAddress.ToString()) + "\",");
				sEndLine.Append("\"" + NormalizeLogField(sDest.ToString()) + "\",");
				sEndLine.Append("\"" + trans.ToString() + "\"");

				sStart = sStartLine.ToString();
				sEnd = sEndLine.ToString();

				bRes = true;
			}
			catch (Exception e)
			{
				AH.m_log.LogMessage(LogType.ERROR, "FAILED: MsgLogEnds");
				AH.m_log.LogMessage(LogType.ERROR, "  Message:  " + e.Message);
				AH.m_log.LogMessage(LogType.ERROR, "  Source:   " + e.Source);
			}
			return bRes;
		}

		/// <summary>
		/// Puts the normalized, quoted subject between the halves and adds the commas around it,
		/// since neither half has one. Example: `D,T,2,"N"` with subject `Hi&lt;TAB&gt;all` and
		/// `"s","r","t"` gives `D,T,2,"N","Hi all","s","r","t"`.
		/// </summary>
		public static string MsgLogAdd(string sStart, string sSubject, string sEnd)
		{
			StringBuilder sRes = new StringBuilder();

			sRes.Append(sStart);
			sRes.Append(",\"" + NormalizeLogField(sSubject) + "\",");
			sRes.Append(sEnd);

			return sRes.ToString();
		}

		public static string MsgLogLine(MailItem mail, string sSubject, RecallRes res, TransRes trans)
		{
			string sRes = null;
			string sStart = null;
			string sEnd = null;

			AH.m_log.LogMessage(LogType.DEBUGDATA, "Begin MsgLogLine('" +  sSubject + "', " + res.ToString() + "," + trans.ToString() + ")");

			// The result stays null when MsgLogEnds fails. The subject comes from the caller, not
			// from the mail.
			if (MsgLogEnds(mail, res, trans, out sStart, out sEnd))
			{
				sRes = MsgLogAdd(sStart, sSubject, sEnd);
			}

			AH.m_log.LogMessage(LogType.DEBUGDATA, "Ready MsgLogLine() = " + (sRes == null ? "<failed>" : sRes));

			return sRes;
		}

		////////////////////////////
		public static string ModuleFileName()
		{
			// Path of the assembly holding this code, or null when it cannot be read;
			// GetUniqueEmlFile and CopyToUniqueFile build their names in its folder.
			string sRes;

			try
			{
				sRes = Assembly.GetExecutingAssembly().Location;
			}
			catch (Exception)
			{
				sRes = null;
			}

			return sRes;
		}


		/// <summary>
		/// Reserves a name by creating an empty file with FileMode.CreateNew, which fails when the
		/// name exists, so a name already taken is never returned. sSubDir is joined to the prefix
		/// by plain concatenation and must end with a separator to name a folder. Example: with a
		/// tick count of 1000, sSubDir "tmp\", prefix "j" and ext "dat", it tries tmp\j000003E8.dat
		/// in the assembly folder, then tmp\j000003E8_1.dat.
		/// </summary>
		public static string GetUniqueEmlFile(string sSubDir, string sPrfx, string sExt)
		{
			string sModFileName = ModuleFileName();
			string sTempPath = null;
			string sRes = null;
			bool bRes = false;
			// The tick count is printed as 8 hex digits. When the name is taken, _1, _2 and so on
			// are appended until CreateNew succeeds. Any other IO error, such as a missing
			// subdirectory, gives null.
			Int32 iTick = System.Environment.TickCount % Int32.MaxValue;
			int i = 0;

			try
			{
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Begin GetUniqueEmlFile()");

				if (null == sModFileName)
				{
					throw new Exception("FAILED: ModuleFileName()");
				}

				sTempPath = Path.GetDirectoryName(sModFileName);

				// The loop ends only by creating a file or by an exception.
				do
				{
					if (0 == i)
					{
						sRes = Path.Combine(sTempPath, sSubDir + sPrfx + iTick.ToString("X8") + "." + sExt);
					}
					else
					{
						sRes = Path.Combine(sTempPath, sSubDir + sPrfx + iTick.ToString("X8") + "_" + i.ToString() + "." + sExt);
					}
					i++;

					// Serializes name probing with CopyToUniqueFile inside this process; CreateNew
					// itself rejects a name taken by any process.
					lock (AH.m_lockUnique)
					{
						try
						{
							// This local is named File but is scoped to the try block, so File in
							// the catch below is System.IO.File again.
							FileInfo File = new FileInfo(sRes);

							FileStream fs = File.Open(FileMode.CreateNew);
							// The file is created empty and closed at once; SaveMail2Disk later
							// opens it with FileMode.Truncate, which requires it to exist.
							fs.Close();
							bRes = true;
						}
						catch (IOException)
						{
							// Any other IO failure, such as a missing folder, ends the search.
							if (!File.Exists(sRes)) throw;
							AH.m_log.LogMessage(LogType.DEBUGDATA, "File aready exists: " + sRes);
						}
					}
				} while (!bRes);
			}
			catch (Exception)
			{
				sRes = null;
			}
			finally
			{
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Ready GetUniqueEmlFile() = " + sRes);
			}

			return sRes;
		}


		/// <summary>
		/// Writes an .eml file in this order: the rcalldefs sender header with the envelope sender,
		/// one rcalldefs recipient header per envelope recipient, the fixed header block, then the
		/// raw MIME stream. Returns the path, or null when the mail is null, no name could be
		/// reserved, or any step throws.
		/// </summary>
		public static string SaveMail2Disk(string sSubDir, string sPrfx, MailItem mail)
		{
			string sFile = GetUniqueEmlFile(sSubDir, sPrfx, "eml");

			FileStream fsEml = null;
			Stream sMimeStream = null;
			ASCIIEncoding asc = new System.Text.ASCIIEncoding();
			Byte[] bytes = null;
			Byte[] bBuffer = new Byte[MRECALL_DB_LONGSTR];
			Int32 iRead = 0;

			try
			{
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Begin SaveMail2Disk()");

				if (null == mail)
				{
					throw new Exception("FAILED: Invalid MailItem");
				}
				if (null == sFile)
				{
					throw new Exception("FAILED: GetUniqueEmlFile()");
				}

				sMimeStream = mail.GetMimeReadStream();

				fsEml = new FileStream(sFile, FileMode.Truncate, FileAccess.Write);

				// ASCIIEncoding turns each non-ASCII character of the address into '?'. Each
				// header line ends with CRLF.
				bytes = asc.GetBytes(rcalldefs.X_SENDER_HEADER + ":" + mail.FromAddress.ToString() + "\r\n");
				fsEml.Write(bytes, 0, bytes.Length);

				foreach (EnvelopeRecipient rcp in mail.Recipients)
				{
					bytes = asc.GetBytes(rcalldefs.X_RECIP_HEADER + ":" + rcp.Address.ToString() + "\r\n");
					fsEml.Write(bytes, 0, bytes.Length);
				}

				bytes = asc.GetBytes(rcalldefs.X_FIXED_HEADERS);
				fsEml.Write(bytes, 0, bytes.Length);

				do
				{
					// Copies in blocks of MRECALL_DB_LONGSTR (1024) bytes. The final Read returns
					// 0, which writes nothing and ends the loop.
					iRead = sMimeStream.Read(bBuffer, 0, bBuffer.Length);
					fsEml.Write(bBuffer, 0, iRead);
				}
				while (iRead > 0);

				fsEml.Flush();
				fsEml.Close();
			}
			catch
			{
				sFile = null;
			}
			finally
			{
				// These Close calls release the handles on the error paths; on success the file
				// stream is already closed and closing it again does nothing.
				if (null != fsEml) fsEml.Close();
				if (null != sMimeStream) sMimeStream.Close();
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Ready SaveMail2Disk() = " + sFile);
			}

			return sFile;
		}

		/// <summary>
		/// File.Delete does not throw when the file is absent, so a missing file still gives true;
		/// other failures are logged and give false.
		/// </summary>
		public static bool DeleteFile(string sPath)
		{
			bool bRes = false;

			try
			{
				File.Delete(sPath);
				
				bRes = true;
			}
			catch (Exception e)
			{
				m_log.LogMessage(LogType.ERROR, "FAILED: DeleteFile(" + sPath + ")");
				m_log.LogMessage(LogType.ERROR, "  Message:  " + e.Message);
				m_log.LogMessage(LogType.ERROR, "  Source:   " + e.Source);
			}

			return bRes;
		}

		/// <summary>
		/// Like GetUniqueEmlFile, but the first name that Move or Copy accepts becomes the result.
		/// Only an existing name leads to the next suffix; any other IOException gives null.
		/// </summary>
		public static string CopyToUniqueFile(string sSrcFile, string sDestSubDir, string sPrfx, string sExt, bool bMove)
		{
			string sModFileName = ModuleFileName();
			string sTempPath = null;
			string sRes = null;
			bool bRes = false;
			Int32 iTick = System.Environment.TickCount % Int32.MaxValue;
			int i = 0;

			try
			{
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Begin CopyToUniqueFile()");

				if (null == sModFileName)
				{
					throw new Exception("FAILED: ModuleFileName()");
				}

				sTempPath = Path.GetDirectoryName(sModFileName);

				do
				{
					if (0 == i)
					{
						sRes = Path.Combine(sTempPath, sDestSubDir + sPrfx + iTick.ToString("X8") + "." + sExt);
					}
					else
					{
						sRes = Path.Combine(sTempPath, sDestSubDir + sPrfx + iTick.ToString("X8") + "_" + i.ToString() + "." + sExt);
					}
					i++;

					lock (AH.m_lockUnique)
					{
						try
						{
							if (bMove)
							{
								// Move, and Copy without overwrite, throw IOException when sRes
								// exists. A missing source throws FileNotFoundException, which is
								// also an IOException; since sRes does not exist then, it ends the
								// search with null.
								File.Move(sSrcFile, sRes);
							}
							else
							{
								File.Copy(sSrcFile, sRes);
							}

							bRes = true;
						}
						catch (IOException)
						{
							// Any other IO failure, such as a missing folder, ends the search.
							if (!File.Exists(sRes)) throw;
							AH.m_log.LogMessage(LogType.DEBUGDATA, "File aready exists: " + sRes);
						}
					}
				} while (!bRes);
			}
			catch (Exception)
			{
				sRes = null;
			}
			finally
			{
				AH.m_log.LogMessage(LogType.DEBUGDATA, "Ready CopyToUniqueFile() = " + sRes);
			}

			return sRes;
		}

        /// <summary>
        /// Writes one job description record to a reserved temp .dat file, moves it under a new
        /// unique name into the jobs folder, and returns that path, or null on failure. typeJob is
        /// stored in both JOB_TYPESUB and JOB_TYPEACT, and the archive folder and log path come
        /// from m_Cfg.
        /// </summary>
        public static string CreateJob(rcallwdbnet.WDBJobTypes typeJob, rcallwdbnet.WDBRNotifTypes typeNotif,
            string sRcallPath, string sArchEml, string sLogLine)
        {
			string sRes = null;

            string sTemp = GetUniqueEmlFile(rcalldefs.CFGDAT_TEMPDIR, rcalldefs.CFGDAT_JOB_FPRFX, "dat");

            try
            {
				// Null texts become empty strings before they are logged and stored.
				if (null == sRcallPath)  sRcallPath = "";
				if (null == sArchEml)    sArchEml = "";
				if (null == sLogLine)    sLogLine = "";

                AH.m_log.LogMessage(LogType.DEBUGDATA, "Begin CreateJob(");
                AH.m_log.LogMessage(LogType.DEBUGDATA, "     " + typeJob + ",");
                AH.m_log.LogMessage(LogType.DEBUGDATA, "     " + typeNotif + ",");
                AH.m_log.LogMessage(LogType.DEBUGDATA, "     '" + sRcallPath + "',");
                AH.m_log.LogMessage(LogType.DEBUGDATA, "     '" + sArchEml + "',");
                AH.m_log.LogMessage(LogType.DEBUGDATA, "     '" + sLogLine + "')");

                rcallwdbnet.WDBRec64 rec = new rcallwdbnet.WDBRec64Class();
                rcallwdbnet.WDBFile64 jdb = new rcallwdbnet.WDBFile64Class();

                rec.SetType(rcallwdbnet.WDBRecTypes.JOBDESCR);

                rec.set_PropDat(rcallwdbnet.WDBIDMY.JOB_TYPESUB, (Int32)typeJob);
                rec.set_PropDat(rcallwdbnet.WDBIDMY.JOB_TYPEACT, (Int32)typeJob);
                // ToFileTime gives the UTC time as a Windows file time count of 100-nanosecond
                // intervals, stored as a decimal.
                rec.set_PropDat(rcallwdbnet.WDBIDMY.JOB_TIMECREAT, (decimal)DateTime.UtcNow.ToFileTime());
                rec.set_PropDat(rcallwdbnet.WDBIDMY.JOB_NOTIFYTYP, (Int32)typeNotif);
                rec.set_PropDat(rcallwdbnet.WDBIDMY.JOB_RECALL_PATH, sRcallPath);
				rec.set_PropDat(rcallwdbnet.WDBIDMY.JOB_RECALL_ARCH, sArchEml);
				rec.set_PropDat(rcallwdbnet.WDBIDMY.JOB_RECALL_ARCHDIR, m_Cfg.ArchDir);
				rec.set_PropDat(rcallwdbnet.WDBIDMY.JOB_RECALL_LOGLINE, sLogLine);
				rec.set_PropDat(rcallwdbnet.WDBIDMY.JOB_RECALL_LOGPATH, m_Cfg.LogPath);

                // The record is written and closed in the temp folder before the move, so the file
                // reaches the jobs folder only once it is complete.
                jdb.Initialize(sTemp, (rcallwdbnet.WDBInitFlags.WRITABLE | rcallwdbnet.WDBInitFlags.CREATE | rcallwdbnet.WDBInitFlags.BINARY));
                jdb.Append(rec);
                jdb.Close();

                sRes = CopyToUniqueFile(sTemp, rcalldefs.CFGDAT_JOBSDIR, rcalldefs.CFGDAT_JOB_FPRFX, "dat", true);
				// Clearing sTemp keeps the finally block from deleting the file that was handed to
				// CopyToUniqueFile.
				sTemp = null;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                m_log.LogMessage(LogType.ERROR, "COM EXCEPTION!!");
                m_log.LogMessage(LogType.ERROR, "  Message:  " + e.Message);
                m_log.LogMessage(LogType.ERROR, "  Source:   " + e.Source);
                m_log.LogMessage(LogType.ERROR, "  Err Code: " + e.ErrorCode.ToString());
            }
            catch (Exception e)
            {
                m_log.LogMessage(LogType.ERROR, "EXCEPTION!!");
                m_log.LogMessage(LogType.ERROR, "  Message:  " + e.Message);
                m_log.LogMessage(LogType.ERROR, "  Source:   " + e.Source);
            }
            finally
			{
				// Deletes the temp file only when an exception skipped the move.
				if (null != sTemp)
				{
					DeleteFile(sTemp);
				}

                m_log.LogMessage(LogType.DEBUGDATA, "Ready CreateJob() = " + sRes);
            }

            return sRes;
        }
 	}
}
