// Stand-in for PowerShell with the Exchange snap-in (System.Management.Automation). It answers
// the cmdlets that InstEx07 sends (install-, enable-, uninstall-, get-transportagent,
// Get-TransportServer, Get-OwaVirtualDirectory) from a state folder named by the environment
// variable EXSHELL_STATE (default: "exshell" beside this assembly); install-transportagent refuses
// an assembly file that does not exist. The folder holds agents.txt
// (one installed agent a line: name, enabled, priority, factory, assembly path, tab-separated;
// the transport host stand-in reads it), and the Pickup, Replay and owa folders.
namespace System.Management.Automation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Management.Automation.Runspaces;

    public class PSSnapInException : Exception
    {
    }

    public class PSPropertyInfo
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public PSPropertyInfo(string sName, object value)
        {
            Name = sName;
            Value = value;
        }
    }

    public class PSPropertyCollection
    {
        private Dictionary<string, PSPropertyInfo> m_props = new Dictionary<string, PSPropertyInfo>(StringComparer.OrdinalIgnoreCase);

        public PSPropertyInfo this[string sName]
        {
            get { PSPropertyInfo p; return m_props.TryGetValue(sName, out p) ? p : null; }
        }

        public void Add(PSPropertyInfo p) { m_props[p.Name] = p; }
    }

    public class PSObject
    {
        public PSPropertyCollection Properties { get; private set; }

        public PSObject() { Properties = new PSPropertyCollection(); }
    }

    public class RunspaceInvoke : IDisposable
    {
        private Runspace m_space;

        public RunspaceInvoke(Runspace space) { m_space = space; }

        /// <summary>
        /// The input argument is ignored here, while PowerShell feeds it to the command as pipeline
        /// input; a failing command yields no result objects, only its exception message as a
        /// string in errors.
        /// </summary>
        public Collection<PSObject> Invoke(string sCmd, IEnumerable input, out IList errors)
        {
            Collection<PSObject> res = new Collection<PSObject>();
            errors = new ArrayList();
            try
            {
                new ExShell(m_space.StateDir).Run(sCmd, res);
            }
            catch (Exception e)
            {
                errors.Add(e.Message);
            }
            return res;
        }

        public void Dispose() { }
    }

    /// <summary>
    /// The Exchange cmdlets, answered from the state folder.
    /// </summary>
    internal class ExShell
    {
        private string m_sDir;
        private string m_sAgents;

        public ExShell(string sDir)
        {
            m_sDir = sDir;
            m_sAgents = Path.Combine(sDir, "agents.txt");
        }

        public void Run(string sCmd, Collection<PSObject> res)
        {
            List<string> tok = Tokenize(sCmd);
            Dictionary<string, string> args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < tok.Count; i++)
            {
                string[] sw = tok[i].Split(new char[] { ':' }, 2);
                if (!sw[0].StartsWith("-"))
                    throw new ArgumentException("A positional parameter cannot be found that accepts argument '" + tok[i] + "'.");
                // Takes a named parameter as -Name:value or -Name value; one at the end with no
                // value gets an empty string, where PowerShell reports a missing argument for a
                // parameter that needs one.
                args[sw[0].Substring(1)] = (sw.Length > 1) ? sw[1] : ((i + 1 < tok.Count) ? tok[++i] : "");
            }

            List<string[]> agents = ReadAgents();
            string sId = Arg(args, "Identity");
            string[] agent = agents.Find(a => string.Compare(a[0], sId, true) == 0);

            switch (tok[0].ToLowerInvariant())
            {
                case "install-transportagent":
                    string sName = Arg(args, "Name");
                    if (agents.Exists(a => string.Compare(a[0], sName, true) == 0))
                        throw new InvalidOperationException("Transport agent \"" + sName + "\" already exists.");
                    if (!File.Exists(Arg(args, "AssemblyPath").Replace('\\', '/')))
                        throw new FileNotFoundException("The assembly file \"" + Arg(args, "AssemblyPath") + "\" doesn't exist.");
                    agents.Add(new string[] { sName, "False", (agents.Count + 1).ToString(), Arg(args, "TransportAgentFactory"), Arg(args, "AssemblyPath") });
                    WriteAgents(agents);
                    break;

                case "enable-transportagent":
                    NeedAgent(agent, sId)[1] = "True";
                    WriteAgents(agents);
                    break;

                case "uninstall-transportagent":
                    agents.Remove(NeedAgent(agent, sId));
                    WriteAgents(agents);
                    break;

                // Without -Identity this throws, while Exchange's Get-TransportAgent then lists
                // every agent.
                case "get-transportagent":
                    NeedAgent(agent, sId);
                    res.Add(Obj("Enabled", bool.Parse(agent[1]), "Priority", int.Parse(agent[2]),
                        "TransportAgentFactory", agent[3], "AssemblyPath", agent[4]));
                    break;

                case "get-transportserver":
                    if (string.Compare(sId, Dns.GetHostName(), true) != 0)
                        throw new ArgumentException("The operation couldn't be performed because object '" + sId + "' couldn't be found.");
                    res.Add(Obj("PickupDirectoryPath", Folder("Pickup"), "ReplayDirectoryPath", Folder("Replay")));
                    break;

                case "get-owavirtualdirectory":
                    // Given relative to the current folder: on Windows this is a drive path, and
                    // under Mono an absolute path would start with '/'.
                    Uri here = new Uri(Directory.GetCurrentDirectory() + "/");
                    res.Add(Obj("Path", Uri.UnescapeDataString(here.MakeRelativeUri(new Uri(Folder("owa"))).ToString())));
                    break;

                default:
                    throw new InvalidOperationException("The term '" + tok[0] + "' is not recognized as a cmdlet.");
            }
        }

        private static string Arg(Dictionary<string, string> args, string sName)
        {
            string sVal;
            return args.TryGetValue(sName, out sVal) ? sVal : null;
        }

        private static string[] NeedAgent(string[] agent, string sId)
        {
            if (agent == null)
                throw new ArgumentException("Transport agent \"" + sId + "\" isn't found.");
            return agent;
        }

        private string Folder(string sName)
        {
            string sPath = Path.GetFullPath(Path.Combine(m_sDir, sName));
            Directory.CreateDirectory(sPath);
            return sPath;
        }

        private static PSObject Obj(params object[] props)
        {
            PSObject o = new PSObject();
            for (int i = 0; i < props.Length; i += 2)
                o.Properties.Add(new PSPropertyInfo((string)props[i], props[i + 1]));
            return o;
        }

        private List<string[]> ReadAgents()
        {
            List<string[]> agents = new List<string[]>();
            if (File.Exists(m_sAgents))
                foreach (string sLine in File.ReadAllLines(m_sAgents))
                    if (sLine.Length > 0)
                        agents.Add(sLine.Split('\t'));
            return agents;
        }

        private void WriteAgents(List<string[]> agents)
        {
            List<string> lines = agents.ConvertAll(a => string.Join("\t", a));
            File.WriteAllLines(m_sAgents, lines.ToArray());
        }

        /// <summary>
        /// Splits a command line into words: "double" and 'single' quotes ('' is a quote) group.
        /// </summary>
        private static List<string> Tokenize(string sCmd)
        {
            List<string> tok = new List<string>();
            StringBuilder sb = null;
            for (int i = 0; i < sCmd.Length; i++)
            {
                char c = sCmd[i];
                if (char.IsWhiteSpace(c))
                {
                    if (sb != null) tok.Add(sb.ToString());
                    sb = null;
                    continue;
                }
                if (sb == null) sb = new StringBuilder();
                if (c == '"' || c == '\'')
                {
                    for (i++; i < sCmd.Length; i++)
                    {
                        if (sCmd[i] == c && !(c == '\'' && i + 1 < sCmd.Length && sCmd[i + 1] == '\''))
                            break;
                        if (sCmd[i] == '\'' && c == '\'')
                            i++;
                        sb.Append(sCmd[i]);
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            if (sb != null) tok.Add(sb.ToString());
            return tok;
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    using System;
    using System.IO;
    using System.Reflection;

    public class RunspaceConfiguration
    {
        public static RunspaceConfiguration Create() { return new RunspaceConfiguration(); }

        /// <summary>
        /// Accepts any snap-in name, loads nothing and never sets a warning; PowerShell throws for
        /// a snap-in that is not registered.
        /// </summary>
        public void AddPSSnapIn(string sName, out PSSnapInException warning)
        {
            warning = null;
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConfiguration rc) { return new Runspace(); }
    }

    public class Runspace
    {
        internal string StateDir { get; private set; }

        public void Open()
        {
            StateDir = Environment.GetEnvironmentVariable("EXSHELL_STATE");
            if (string.IsNullOrEmpty(StateDir))
                StateDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "exshell");
            Directory.CreateDirectory(StateDir);
        }

        /// <summary>
        /// Does nothing here; after PowerShell's Close, commands invoked on the runspace fail.
        /// </summary>
        public void Close() { }
    }
}
