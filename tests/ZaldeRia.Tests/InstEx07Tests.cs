/*
 * Runs InstEx07's install, uninstall, init and diagnose jobs against a scratch folder and registry
 * under the temp path. The static constructor points Mono's registry at the scratch folder. Each
 * test instance then gets a fresh install folder holding a copy of wdbConfig.dat and an empty
 * agent dll. EXSHELL_STATE points at that folder's exshell directory, where the shell commands
 * keep agents.txt and Pickup, and the product registry keys are cleared. Tests read results back
 * from the config record, agents.txt and the registry.
 */
namespace ZaldeRia.Tests
{
    using System;
    using System.IO;
    using InstEx07;
    using Microsoft.Win32;
    using rcallwdbnet;
    using Xunit;

    /// <summary>
    /// InstEx07's jobs through InstallJob, Ex07 and CInitEx2007, against the shell stand-in and a
    /// scratch registry.
    /// </summary>
    public class InstEx07Tests
    {
        /// <summary>
        /// One random root per test run; each test instance gets its own folder under it.
        /// </summary>
        private static readonly string s_sScratch = Path.Combine(Path.GetTempPath(), "zrinst_" + Path.GetRandomFileName());

        private string m_sDir;      // install folder
        private string m_sState;    // shell stand-in state

        static InstEx07Tests()
        {
            // Set once in the static constructor, before any test touches Registry, so that all
            // keys land under the scratch folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(s_sScratch, "registry"));
        }

        public InstEx07Tests()
        {
            // Ends with the separator because paths are joined to it by concatenation.
            m_sDir = Path.Combine(s_sScratch, Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            m_sState = Path.Combine(m_sDir, "exshell");
            Directory.CreateDirectory(m_sDir + "config");
            // Copies wdbConfig.dat from the working folder, so every test starts from the same
            // store.
            File.Copy("wdbConfig.dat", m_sDir + "config/wdbConfig.dat");
            // An empty file at the path the agent registration points to.
            File.WriteAllText(m_sDir + CNST.RCALLAGENT_DLL, "");
            Environment.SetEnvironmentVariable("EXSHELL_STATE", m_sState);
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Powershell\1").SetValue("Install", 1, RegistryValueKind.DWord);
            // Removing the product keys and the Wow6432Node tree keeps one test's registry writes
            // out of the next.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\ZaldeRia Software", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node", false);
        }

        private WDBRec64 ReadConfig()
        {
            WDBFile64 wdb = new WDBFile64();
            WDBRec64 rec = new WDBRec64();
            wdb.Initialize(m_sDir + "config/wdbConfig.dat", 0);
            // Reads the first config record; callers check its properties.
            wdb.ReadFirst(rec, (WDBID)CNST.REC_CONFIG, 0);
            wdb.Close();
            return rec;
        }

        private static void SetAdminEmail(string sEml, int iType)
        {
            RegistryKey hk = Registry.LocalMachine.CreateSubKey(CNST.PRODUCT_REGPATH);
            hk.SetValue(CNST.ADMIN_EMAIL_KEY, sEml);
            hk.SetValue(CNST.ADMIN_EMAILTYPE_KEY, iType, RegistryValueKind.DWord);
        }

        [Fact]
        public void InstallRegistersAgentAndFillsStore()
        {
            SetAdminEmail("admin@corp.example", 2);

            Assert.Equal(0, new InstallJob().InstReq());
            Assert.Equal(0, new InstallJob().InstAgent(m_sDir));

            string[] agent = File.ReadAllLines(Path.Combine(m_sState, "agents.txt"))[0].Split('\t');
            // The first line of agents.txt is tab-separated: agent name, "True", "1", factory and
            // the dll's full path in the install folder.
            Assert.Equal(new string[] { CNST.RCALLAGENT_NAME, "True", "1", CNST.RCALLAGENT_FACTORY, m_sDir + CNST.RCALLAGENT_DLL }, agent);

            WDBRec64 rec = ReadConfig();
            // The root folder becomes Pickup under the state folder.
            Assert.Equal(Path.Combine(m_sState, "Pickup"), rec.get_PropDat((WDBID)CNST.P_RCALL_ROOT_DIR));
            Assert.Equal("admin@corp.example", rec.get_PropDat((WDBID)CNST.P_EMAIL_ADMIN_ADDRESS));
            Assert.Equal(true, rec.get_PropDat((WDBID)CNST.P_EMAIL_ADMIN));
            // After install, Delete_Time reads 60.
            Assert.Equal(60, rec.get_PropDat(RCall.RCallIDs.Delete_Time));
            // The registry's address is taken once, and the key is mirrored for 32-bit readers.
            Assert.Equal(0, Registry.LocalMachine.OpenSubKey(CNST.PRODUCT_REGPATH).GetValue(CNST.ADMIN_EMAILTYPE_KEY));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\ZaldeRia Software\ZaldeRia Message Recall"));

            // A reinstall removes the old agent first.
            Assert.Equal(0, new InstallJob().InstAgent(m_sDir));
            // Still one line, not two, after the second install.
            Assert.Single(File.ReadAllLines(Path.Combine(m_sState, "agents.txt")));
        }

        [Fact]
        public void AdminEmailTypeZeroLeavesStoreAlone()
        {
            SetAdminEmail("admin@corp.example", 0);
            // With email type 0, AutoInit writes no admin address but still sets the root folder.
            Assert.Equal(0, new InstallJob().AutoInit(m_sDir, false));

            WDBRec64 rec = ReadConfig();
            Assert.Equal("", rec.get_PropDat((WDBID)CNST.P_EMAIL_ADMIN_ADDRESS));
            Assert.Equal(Path.Combine(m_sState, "Pickup"), rec.get_PropDat((WDBID)CNST.P_RCALL_ROOT_DIR));
        }

        [Fact]
        public void AutoForceRebuildsTheRecord()
        {
            bool bInit;
            // The force flag is true, and bInit reports that the record was rebuilt.
            Assert.True(new CInitEx2007().AutoInitEx2007(new Ex07(), m_sDir, true, out bInit));
            Assert.True(bInit);

            WDBFile64 wdb = new WDBFile64();
            wdb.Initialize(m_sDir + "config/wdbConfig.dat", 0);
            // K_REFRESHPENDING is read from the store itself, not from the config record.
            Assert.Equal(true, wdb.get_PropDat((WDBID)CNST.K_REFRESHPENDING));
            WDBRec64 rec = ReadConfig();
            Assert.NotEqual(0m, rec.get_PropDat((WDBID)CNST.P_SERVICE_CREATE));
            // A rebuilt record has a non-zero create time, with the last refresh equal to it.
            Assert.Equal(rec.get_PropDat((WDBID)CNST.P_SERVICE_CREATE), rec.get_PropDat((WDBID)CNST.P_LAST_REFRESH));
            Assert.Equal(false, rec.get_PropDat((WDBID)CNST.P_INITDONE));
        }

        [Fact]
        public void AutoInitWithoutConfigRecordOrStore()
        {
            bool bInit;

            // A store without a config record is left as it is, and that counts as success.
            File.WriteAllText(m_sDir + "config/wdbConfig.dat", "LASTID 0\n");
            Assert.True(new CInitEx2007().AutoInitEx2007(new Ex07(), m_sDir, true, out bInit));
            Assert.False(bInit);
            // The file is unchanged byte for byte.
            Assert.Equal("LASTID 0\n", File.ReadAllText(m_sDir + "config/wdbConfig.dat"));

            // No store at all fails.
            File.Delete(m_sDir + "config/wdbConfig.dat");
            Assert.False(new CInitEx2007().AutoInitEx2007(new Ex07(), m_sDir, true, out bInit));
        }

        [Fact]
        public void DiagnoseTellsOkNoAgentsAndBroken()
        {
            Ex07 ex = new Ex07();
            // Before any install, no agent is listed.
            Assert.Equal(MSGRCALL_DIAG.NOAGENTS, ex.Diagnose());

            Assert.True(ex.InstallRcallAgent(m_sDir));
            Assert.Equal(MSGRCALL_DIAG.OK, ex.Diagnose());

            string sAgents = Path.Combine(m_sState, "agents.txt");
            // Switching the enabled column from True to False turns OK into BROKEN.
            File.WriteAllText(sAgents, File.ReadAllText(sAgents).Replace("\tTrue\t", "\tFalse\t"));
            Assert.Equal(MSGRCALL_DIAG.BROKEN, ex.Diagnose());
        }

        [Fact]
        public void GetPropsWritesOwaPath()
        {
            string sIni = Path.Combine(m_sDir, "props.ini");
            Assert.Equal(0, new InstallJob().GetExProps(sIni));

            string[] lines = File.ReadAllLines(sIni);
            Assert.Equal("[Exchange]", lines[0]);
            Assert.StartsWith("OwaPath=", lines[1]);
            // The text after "OwaPath=" (8 characters) must name an existing folder.
            Assert.True(Directory.Exists(lines[1].Substring(8)));
        }

        [Fact]
        public void UninstallRemovesAgentAndWowCopy()
        {
            // Uninstalling while no agent is registered returns 1; the install that follows
            // succeeds.
            Registry.LocalMachine.CreateSubKey(CNST.PRODUCT_REGPATH).SetValue("x", 1);
            Assert.Equal(1, new InstallJob().UnInstAgent(true));
            Assert.Equal(0, new InstallJob().InstAgent(m_sDir));

            // -uninstupg keeps the 32-bit copy, -uninstall removes it with the emptied vendor key.
            Assert.Equal(0, new InstallJob().UnInstAgent(false));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\ZaldeRia Software\ZaldeRia Message Recall"));
            Assert.Equal(0, new InstallJob().InstAgent(m_sDir));
            Assert.Equal(0, new InstallJob().UnInstAgent(true));
            // After the full uninstall, agents.txt is left empty.
            Assert.Empty(File.ReadAllLines(Path.Combine(m_sState, "agents.txt")));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\ZaldeRia Software"));
            Assert.Equal(0, new InstallJob().UnInstReq());
        }
    }
}
