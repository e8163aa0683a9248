// Stand-in for Exchange's transport agent API (Microsoft.Exchange.Data.Transport), only the
// members the recall agent and AH's dumps use, plus the host's part: PickupFile turns a pickup
// .eml file into a MailItem, and RoutingAgent.RaiseSubmittedMessage lets the transport host
// stand-in raise the event. The MAPI message class comes from the header X-MAPI-Message-Class
// (absent: IPM.Note); X-Sender and X-Receiver headers give the envelope as in Exchange's pickup.
namespace Microsoft.Exchange.Data.Transport
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Exchange.Data.Transport.Email;

    public class SmtpServer
    {
    }

    public struct RoutingAddress
    {
        private string m_sAddr;

        public RoutingAddress(string sAddr) { m_sAddr = sAddr; }

        public override string ToString() { return m_sAddr ?? ""; }
    }

    public class EnvelopeRecipient
    {
        public EnvelopeRecipient(string sAddr)
        {
            Address = OriginalRecipient = new RoutingAddress(sAddr);
            Properties = new Dictionary<string, object>();
        }

        public RoutingAddress Address { get; private set; }
        public RoutingAddress OriginalRecipient { get; private set; }
        /// <summary>
        /// Always "Smtp" here, a string, whatever the recipient; in Exchange this is an enum value
        /// that depends on how the recipient is routed.
        /// </summary>
        public string OutboundDeliveryMethod { get { return "Smtp"; } }
        public string RequestedReports { get { return "None"; } }
        public IDictionary<string, object> Properties { get; private set; }
    }

    public class MailItem
    {
        private byte[] m_mime;

        public MailItem(RoutingAddress from, List<EnvelopeRecipient> rcps, EmailMessage msg, byte[] mime)
        {
            FromAddress = from;
            Recipients = rcps;
            Message = msg;
            m_mime = mime;
            DateTimeReceived = DateTime.UtcNow;
            EnvelopeId = Guid.NewGuid().ToString();
            Properties = new Dictionary<string, object>();
        }

        public DateTime DateTimeReceived { get; private set; }
        public string DeliveryPriority { get { return "Normal"; } }
        public string DsnFormatRequested { get { return "Default"; } }
        public string EnvelopeId { get; private set; }
        public RoutingAddress FromAddress { get; private set; }
        public string InboundDeliveryMethod { get { return "File"; } }
        public long MimeStreamLength { get { return m_mime.Length; } }
        public string OriginalAuthenticator { get { return ""; } }
        public string OriginatingDomain { get { return ""; } }
        public IDictionary<string, object> Properties { get; private set; }
        public List<EnvelopeRecipient> Recipients { get; private set; }
        public EmailMessage Message { get; private set; }

        public Stream GetMimeReadStream() { return new MemoryStream(m_mime, false); }
    }
}

namespace Microsoft.Exchange.Data.Transport.Email
{
    using System;

    public class EmailRecipient
    {
        public EmailRecipient(string sName, string sAddr)
        {
            DisplayName = sName;
            NativeAddress = SmtpAddress = sAddr;
        }

        public string DisplayName { get; private set; }
        public string NativeAddress { get; private set; }
        public string NativeAddressType { get { return "SMTP"; } }
        public string SmtpAddress { get; private set; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public EmailRecipient From { get; set; }
        public EmailRecipient DispositionNotificationTo { get; set; }
        /// <summary>
        /// Always DateTime.MaxValue here, whatever the message holds; Exchange's EmailMessage reads
        /// the expiry from the message.
        /// </summary>
        public DateTime Expires { get { return DateTime.MaxValue; } }
        public bool IsInterpersonalMessage { get { return MapiMessageClass.StartsWith("IPM.", StringComparison.OrdinalIgnoreCase); } }
        /// <summary>
        /// Always false here; Exchange's EmailMessage gives true for an opaque-signed or encrypted
        /// message.
        /// </summary>
        public bool IsOpaqueMessage { get { return false; } }
        public bool IsSystemMessage { get { return false; } }
        public string MapiMessageClass { get; set; }
        public string MessageId { get; set; }
        /// <summary>
        /// Always "None" here, a string; in Exchange this is an enum value that reflects the
        /// message's actual signing or encryption.
        /// </summary>
        public string MessageSecurityType { get { return "None"; } }
    }
}

namespace Microsoft.Exchange.Data.Transport.Routing
{
    using System;

    public delegate void SubmittedMessageEventHandler(SubmittedMessageEventSource source, QueuedMessageEventArgs e);

    public class QueuedMessageEventArgs : EventArgs
    {
        public QueuedMessageEventArgs(MailItem mail) { MailItem = mail; }

        public MailItem MailItem { get; private set; }
    }

    public class SubmittedMessageEventSource
    {
        /// <summary>
        /// Read by the host: how long to hold the message, and whether it is dropped.
        /// </summary>
        public TimeSpan? DeferTime { get; private set; }
        public bool Deleted { get; private set; }

        public void Defer(TimeSpan waitTime) { DeferTime = waitTime; }

        public void Delete() { Deleted = true; }
    }

    public abstract class RoutingAgent
    {
        public event SubmittedMessageEventHandler OnSubmittedMessage;

        /// <summary>
        /// The host's part: raises OnSubmittedMessage for one message.
        /// </summary>
        public void RaiseSubmittedMessage(SubmittedMessageEventSource source, QueuedMessageEventArgs e)
        {
            if (OnSubmittedMessage != null)
                OnSubmittedMessage(source, e);
        }
    }

    public abstract class RoutingAgentFactory
    {
        public abstract RoutingAgent CreateAgent(SmtpServer server);
    }
}

namespace Microsoft.Exchange.Data.Transport.Smtp
{
    using System;
    using System.Collections.Generic;
    using System.Net.Mail;
    using System.Text;
    using Microsoft.Exchange.Data.Transport.Email;

    /// <summary>
    /// The host's part: a pickup-folder message file as a MailItem.
    /// </summary>
    public static class PickupFile
    {
        public static MailItem Parse(string sEml)
        {
            string[] parts = sEml.Replace("\r\n", "\n").Split(new string[] { "\n\n" }, 2, StringSplitOptions.None);
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
            StringBuilder mime = new StringBuilder();

            foreach (string sLine in parts[0].Split('\n'))
            {
                if ((sLine.StartsWith(" ") || sLine.StartsWith("\t")) && headers.Count > 0)
                {
                    KeyValuePair<string, string> last = headers[headers.Count - 1];
                    headers[headers.Count - 1] = new KeyValuePair<string, string>(last.Key, last.Value + " " + sLine.Trim());
                }
                else if (sLine.IndexOf(':') > 0)
                {
                    headers.Add(new KeyValuePair<string, string>(sLine.Substring(0, sLine.IndexOf(':')).Trim(), sLine.Substring(sLine.IndexOf(':') + 1).Trim()));
                }
            }

            EmailMessage msg = new EmailMessage();
            msg.MapiMessageClass = "IPM.Note";
            string sSender = null;
            List<EnvelopeRecipient> rcps = new List<EnvelopeRecipient>(), envRcps = new List<EnvelopeRecipient>();

            foreach (KeyValuePair<string, string> h in headers)
            {
                switch (h.Key.ToLowerInvariant())
                {
                    // The pickup envelope is not part of the message.
                    case "x-sender": sSender = new MailAddress(h.Value).Address; continue;
                    case "x-receiver": envRcps.Add(new EnvelopeRecipient(new MailAddress(h.Value).Address)); continue;
                    case "subject": msg.Subject = h.Value; break;
                    case "message-id": msg.MessageId = h.Value; break;
                    case "x-mapi-message-class": msg.MapiMessageClass = h.Value; break;
                    case "from": msg.From = Recipient(h.Value); break;
                    case "disposition-notification-to": msg.DispositionNotificationTo = Recipient(h.Value); break;
                    case "to":
                    case "cc":
                    case "bcc":
                        MailAddressCollection list = new MailAddressCollection();
                        list.Add(h.Value);
                        foreach (MailAddress a in list)
                            rcps.Add(new EnvelopeRecipient(a.Address));
                        break;
                }
                mime.Append(h.Key + ": " + h.Value + "\r\n");
            }
            mime.Append("\r\n");
            if (parts.Length > 1)
                mime.Append(parts[1].Replace("\n", "\r\n"));

            if (sSender == null && msg.From != null)
                sSender = msg.From.SmtpAddress;
            return new MailItem(new RoutingAddress(sSender), envRcps.Count > 0 ? envRcps : rcps, msg, Encoding.UTF8.GetBytes(mime.ToString()));
        }

        private static EmailRecipient Recipient(string sValue)
        {
            MailAddress a = new MailAddress(sValue);
            return new EmailRecipient(a.DisplayName, a.Address);
        }
    }
}
