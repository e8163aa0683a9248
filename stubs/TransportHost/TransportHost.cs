// Stand-in for the Exchange transport service, the host's part only. It loads the enabled agents
// that the Exchange shell stand-in recorded in $EXSHELL_STATE/agents.txt (InstEx07 -install),
// creates each through its factory, turns every .eml file of the pickup folder into a MailItem and
// raises OnSubmittedMessage. A deferred message is raised again after its delay, a deleted one is
// dropped, any other is written into the Delivered folder without its Bcc header. While anything
// is pending it keeps taking new files from the pickup folder. One line per outcome; it ends when
// nothing is pending.
namespace TransportHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Microsoft.Exchange.Data.Transport;
    using Microsoft.Exchange.Data.Transport.Routing;
    using Microsoft.Exchange.Data.Transport.Smtp;

    static class Program
    {
        private class Pending
        {
            public string sName;
            public MailItem mail;
            public DateTime tmDue;
        }

        static int Main(string[] args)
        {
            string sState = Environment.GetEnvironmentVariable("EXSHELL_STATE");
            if (string.IsNullOrEmpty(sState))
                sState = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "exshell");

            List<RoutingAgent> agents = new List<RoutingAgent>();
            string sAgents = Path.Combine(sState, "agents.txt");
            List<string[]> lines = new List<string[]>();
            if (File.Exists(sAgents))
                foreach (string sLine in File.ReadAllLines(sAgents))
                    if (sLine.Length > 0)
                        lines.Add(sLine.Split('\t'));
            lines.Sort((a, b) => int.Parse(a[2]).CompareTo(int.Parse(b[2])));
            foreach (string[] a in lines)
            {
                if (!bool.Parse(a[1]))
                    continue;
                Assembly asm = Assembly.LoadFrom(a[4].Replace('\\', '/'));
                RoutingAgentFactory factory = (RoutingAgentFactory)Activator.CreateInstance(asm.GetType(a[3], true));
                agents.Add(factory.CreateAgent(new SmtpServer()));
                Console.WriteLine("Agent loaded: " + a[0]);
            }

            string sPickup = Path.Combine(sState, "Pickup");
            string sDelivered = Path.Combine(sState, "Delivered");
            Directory.CreateDirectory(sPickup);
            Directory.CreateDirectory(sDelivered);

            List<Pending> queue = new List<Pending>();
            TakePickup(sPickup, queue);

            while (queue.Count > 0)
            {
                Pending p = queue[0];
                foreach (Pending q in queue)
                    if (q.tmDue < p.tmDue)
                        p = q;
                if (p.tmDue > DateTime.UtcNow)
                {
                    // While a message waits, new files in the pickup folder are taken too.
                    Thread.Sleep(200);
                    TakePickup(sPickup, queue);
                    continue;
                }
                queue.Remove(p);

                string sRes = "delivered";
                foreach (RoutingAgent agent in agents)
                {
                    SubmittedMessageEventSource source = new SubmittedMessageEventSource();
                    agent.RaiseSubmittedMessage(source, new QueuedMessageEventArgs(p.mail));
                    if (source.Deleted)
                    {
                        sRes = "deleted";
                        break;
                    }
                    if (source.DeferTime.HasValue)
                    {
                        sRes = "deferred " + source.DeferTime.Value.TotalSeconds + " s";
                        p.tmDue = DateTime.UtcNow + source.DeferTime.Value;
                        queue.Add(p);
                        break;
                    }
                }

                if (sRes == "delivered")
                {
                    // As a transport does, the delivered copy leaves out the Bcc header.
                    string sMime;
                    using (StreamReader sr = new StreamReader(p.mail.GetMimeReadStream()))
                        sMime = sr.ReadToEnd();
                    int iBody = sMime.IndexOf("\r\n\r\n") + 2;
                    File.WriteAllText(Path.Combine(sDelivered, p.sName),
                        Regex.Replace(sMime.Substring(0, iBody), "^Bcc:.*\r\n", "", RegexOptions.Multiline | RegexOptions.IgnoreCase) + sMime.Substring(iBody));
                }
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + p.sName + ": " + sRes);
            }

            return 0;
        }

        private static void TakePickup(string sPickup, List<Pending> queue)
        {
            List<FileInfo> files = new List<FileInfo>(new DirectoryInfo(sPickup).GetFiles("*.eml"));
            files.Sort((a, b) => a.LastWriteTimeUtc != b.LastWriteTimeUtc ? a.LastWriteTimeUtc.CompareTo(b.LastWriteTimeUtc) : string.CompareOrdinal(a.Name, b.Name));
            foreach (FileInfo fi in files)
            {
                queue.Add(new Pending { sName = fi.Name, mail = PickupFile.Parse(File.ReadAllText(fi.FullName)), tmDue = DateTime.UtcNow });
                fi.Delete();
            }
        }
    }
}
