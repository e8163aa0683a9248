/*
 * Command-line front end that installs, removes, initialises and checks an agent, and reports to
 * the user through Windows Forms message boxes. Main picks one InstallJob method from the first
 * argument, compared case-insensitively. It returns that method's result as the exit code, 0 for
 * success and 1 for failure. No argument, or an unknown one, runs the install prerequisite check.
 * InstallJob logs exceptions through a LogHelper beside the executable and calls Ex07 and
 * CInitEx2007 for the agent steps. WOW6432Registry copies the product's registry data into the
 * Wow6432Node path.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;
using ZaldeRia.Diagnostics;


namespace InstEx07
{
    static class Program
    {
        public static MSGRCALL_VER _rcall_ver;

        [STAThread]
        static int Main(string[] args)
        {
            InstallJob job = new InstallJob();
            int nRes = 0;

            // -install, -auto and -autoforce take an optional install path as second argument.
            // -getprops needs an INI path there; without one it falls through to the prerequisite
            // check. -instWOW and -uninstWOW leave the exit code at 0.
            if (args.Length == 0)
                nRes = job.InstReq();
            else if (string.Compare(args[0], "-instreq", true) == 0)
                nRes = job.InstReq();
            else if (string.Compare(args[0], "-uninstreq", true) == 0)
                nRes = job.UnInstReq();
            else if (string.Compare(args[0], "-install", true) == 0)
                nRes = job.InstAgent((args.Length > 1) ? args[1] : null);
            else if (string.Compare(args[0], "-uninstall", true) == 0)
                nRes = job.UnInstAgent(true);
            else if (string.Compare(args[0], "-uninstupg", true) == 0)
                nRes = job.UnInstAgent(false);
            else if (string.Compare(args[0], "-instWOW", true) == 0)
                WOW6432Registry.InstallWOWReg();
            else if (string.Compare(args[0], "-uninstWOW", true) == 0)
                WOW6432Registry.UnInstallWOWReg();

            else if (string.Compare(args[0], "-auto", true) == 0)
                nRes = job.AutoInit((args.Length > 1) ? args[1] : null, false);
            else if (string.Compare(args[0], "-autoforce", true) == 0)
                nRes = job.AutoInit((args.Length > 1) ? args[1] : null, true);

            else if ((string.Compare(args[0], "-getprops", true) == 0) && (args.Length > 1))
                nRes = job.GetExProps(args[1]);

            else if (string.Compare(args[0], "-diag", true) == 0)
                nRes = job.Diagnose();

            else
                nRes = job.InstReq();

            return nRes;
        }

        /// <summary>
        /// A null result makes LogHelper.Init fail, which leaves logging off rather than throwing.
        /// </summary>
        public static string ModuleFileName()
        {
            string sRes = null;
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
    }

    class InstallJob
    {
        /// <summary>
        /// bMod true turns the executable path into a .log file next to it, or in a diagnostics
        /// subfolder when one exists; each InstallJob gets its own logger.
        /// </summary>
        private LogHelper m_log = new LogHelper(Program.ModuleFileName(), true, true);

        /// <summary>
        /// Used by GetExProps; a zero return means the write failed.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(
            string section,
            string key,
            string def,
            StringBuilder retVal,
            int size,
            string filePath);

        /// <summary>
        /// A mutex name that already exists is taken to mean the configuration tool is open. While
        /// it is open, the user is asked to close it and may retry. Cancel ends the loop with true,
        /// which callers treat as a blocking condition.
        /// </summary>
        bool IsCfgRunning()
        {
            bool bRes = false;
            bool bFlg = false;
            Mutex m = null;

            DialogResult dRes = DialogResult.Retry;

            do
            {
                try
                {
                    // initiallyOwned is false and the handle is closed at once, so the check never
                    // holds the mutex or keeps it alive; createdNew false means the name already
                    // existed.
                    m = new Mutex(false, "MSGRCFG-9646D29A-9EA4-40af-9DBB-5C653E81D092", out bFlg);
                    bRes = !bFlg;
                    if (m != null)
                    {
                        m.Close();
                        m = null;
                    }
                }
                catch (UnauthorizedAccessException e)
                {
                    // Access denied means the mutex exists under rights this process lacks, so it
                    // counts as running; any other exception below counts as not running.
                    m_log.LogMessage(LogType.EVVINOR_ERR, "EXCEPTION in IsCfgRunning()");
                    m_log.LogMessage(LogType.EVVINOR_ERR, "  Message:  " + e.Message);
                    m_log.LogMessage(LogType.EVVINOR_ERR, "  Source:   " + e.Source);
                    bRes = true;
                }
                catch (Exception e)
                {
                    m_log.LogMessage(LogType.EVVINOR_ERR, "EXCEPTION in IsCfgRunning()");
                    m_log.LogMessage(LogType.EVVINOR_ERR, "  Message:  " + e.Message);
                    m_log.LogMessage(LogType.EVVINOR_ERR, "  Source:   " + e.Source);
                    bRes = false;
                }


                if (bRes)
                {
                    dRes = MessageBox.Show(CNST.STR_CLOSE_CONFIG, CNST.STR_CAPTION, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                }

            } while ((dRes == DialogResult.Retry) && (bRes != false));

            return bRes;
        }

        /// <summary>
        /// True only when HKLM\SOFTWARE\Microsoft\Powershell\1 has a nonzero DWORD value named
        /// Install. A missing key, another value kind or an exception gives false, and any false
        /// result shows its own error box, so callers need not report it.
        /// </summary>
        private bool IsPowerShellInst()
        {
            bool bRes = false;
            Microsoft.Win32.RegistryKey key = null;

            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Powershell\1");

                if (key != null)
                {
                    object oKeyVal;
                    oKeyVal = key.GetValue("Install");

                    if (oKeyVal != null)
                    {
                        if (key.GetValueKind("Install") == Microsoft.Win32.RegistryValueKind.DWord)
                        {
                            // A DWORD value comes back boxed as int, so the cast holds once the
                            // kind has been checked.
                            bRes = ((int)oKeyVal != 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_log.LogMessage(LogType.EVVINOR_ERR, "EXCEPTION in IsPowerShellInst()");
                m_log.LogMessage(LogType.EVVINOR_ERR, "  Message:  " + e.Message);
                m_log.LogMessage(LogType.EVVINOR_ERR, "  Source:   " + e.Source);
                bRes = false;
            }
            finally
            {
                if (key != null) key.Close();
            }

            if (!bRes)
            {
                MessageBox.Show(CNST.STR_SHELL_NOT_INSTALLED, CNST.STR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return bRes;
        }

        /// <summary>
        /// Exit code 1 when the shell is missing or the configuration tool is left open; because of
        /// the short-circuit, the mutex check and its retry prompt run only when the shell is
        /// present.
        /// </summary>
        public int InstReq()
        {
            bool bError = false;

            bError = !IsPowerShellInst() || IsCfgRunning();

            return (bError) ? 1 : 0;
        }

        /// <summary>
        /// 0 when the configuration tool is not running, 1 when the user cancelled while it was
        /// still open.
        /// </summary>
        public int UnInstReq()
        {
            return (!IsCfgRunning()) ? 0 : 1;
        }

        /// <summary>
        /// The install result alone decides the exit code. An initialisation failure only shows a
        /// warning and still returns 0 if the install succeeded. An exception anywhere gives 1 and
        /// the install error box.
        /// </summary>
        public int InstAgent(string sPath)
        {
            bool bRes = false;
            bool bFull = false;
            Ex07 ex = new Ex07();
            CInitEx2007 init = new CInitEx2007();

            try
            {
                // Paths are made to end in a separator: " D:\kit " becomes "D:\kit\", while
                // "D:/kit/" is kept as is.
                if ((sPath == null) || (sPath.Length == 0))
                {
                    sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
                }
                else
                {
                    sPath = sPath.Trim();
                    if ((sPath[sPath.Length - 1] != '\\') && (sPath[sPath.Length - 1] != '/'))
                    {
                        sPath += "\\";
                    }
                }

                // Install always into both reg hives if on a x64 bit system. On 32 bit system call has no effect.
                WOW6432Registry.InstallWOWReg();

                // The registry copy above runs first, so it reflects the product key as it stands
                // before this install call.
                bRes = ex.InstallRcallAgent(sPath);

                // bFull decides whether the success box appears; a true result with bFull false
                // shows nothing.
                if (init.AutoInitEx2007(ex, sPath, false, out bFull))
                {
                    if (bFull)
                    {
                        MessageBox.Show(CNST.STR_AUTOINIT_OK,
                            CNST.STR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    MessageBox.Show(CNST.STR_AUTOINIT_FAIL,
                        CNST.STR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception e)
            {
                m_log.LogMessage(LogType.EVVINOR_ERR, "EXCEPTION in InstAgent()");
                m_log.LogMessage(LogType.EVVINOR_ERR, "  Message:  " + e.Message);
                m_log.LogMessage(LogType.EVVINOR_ERR, "  Source:   " + e.Source);
                bRes = false;
            }

            if (!bRes)
            {
                MessageBox.Show("ERROR: Failed on installing the ZaldeRia Message Recall Agent\r\n" +
                    "Please contact ZaldeRia Support on support@vendor.example\r\n",
                    CNST.STR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return (bRes) ? 0 : 1;
        }

        /// <summary>
        /// With bFull false (the -uninstupg option) the agent is removed but the Wow6432Node copy
        /// stays. The exit code reflects only UnInstallRcallAgent.
        /// </summary>
        public int UnInstAgent(bool bFull)
        {
            Ex07 ex = new Ex07();
            bool bRes = false;

            bRes = ex.UnInstallRcallAgent();

            // Remove registry data on both reg hives if on a x64 bit system. On 32 bit system call has no effect.
            if (bFull)
                WOW6432Registry.UnInstallWOWReg();

            return (bRes) ? 0 : 1;
        }

        /// <summary>
        /// Stores the path from ReadOWADir in sIniPath under section "Exchange", key "OwaPath". The
        /// short-circuit skips the write when the read fails, and 0 is returned only when both
        /// succeed.
        /// </summary>
        public int GetExProps(string sIniPath)
        {
            Ex07 ex = new Ex07();
            string sOwa = "";

            bool bRes = ex.ReadOWADir(ref sOwa) &&
                (WritePrivateProfileString("Exchange", "OwaPath", sOwa, sIniPath) != 0);

            return (bRes) ? 0 : 1;
        }

        /// <summary>
        /// Same path handling as InstAgent, but with no agent install and no registry copy; bForce
        /// is passed through to AutoInitEx2007. The exit code is 0 whenever AutoInitEx2007 returns,
        /// even false with its warning box; only an exception gives 1.
        /// </summary>
        public int AutoInit(string sPath, bool bForce)
        {
            bool bRes = false;
            bool bFull = false;
            Ex07 ex = new Ex07();
            CInitEx2007 init = new CInitEx2007();

            try
            {
                if ((sPath == null) || (sPath.Length == 0))
                {
                    sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
                }
                else
                {
                    sPath = sPath.Trim();
                    if ((sPath[sPath.Length - 1] != '\\') && (sPath[sPath.Length - 1] != '/'))
                    {
                        sPath += "\\";
                    }
                }

                if (init.AutoInitEx2007(ex, sPath, bForce, out bFull))
                {
                    if (bFull)
                    {
                        MessageBox.Show(CNST.STR_AUTOINIT_OK,
                            CNST.STR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    MessageBox.Show(CNST.STR_AUTOINIT_FAIL,
                        CNST.STR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                bRes = true;
            }
            catch (Exception e)
            {
                m_log.LogMessage(LogType.EVVINOR_ERR, "EXCEPTION in AutoInit()");
                m_log.LogMessage(LogType.EVVINOR_ERR, "  Message:  " + e.Message);
                m_log.LogMessage(LogType.EVVINOR_ERR, "  Source:   " + e.Source);
                MessageBox.Show(CNST.STR_AUTOINIT_FAIL,
                    CNST.STR_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                bRes = false;
            }

            return (bRes) ? 0 : 1;
        }

        /// <summary>
        /// Runs each check in turn and shows its outcome in a separate message box, always
        /// returning 0; without the shell it stops after IsPowerShellInst's error box.
        /// </summary>
        public int Diagnose()
        {
            if (!IsPowerShellInst())
                return 0;

            Ex07 ex = new Ex07();
            MSGRCALL_DIAG dbTyp = ex.Diagnose();

            // Only NOAGENTS and BROKEN produce a message; any other result passes silently, and
            // the pickup and OWA checks run in every case.
            switch (dbTyp)
            {
                case MSGRCALL_DIAG.NOAGENTS:
                    MessageBox.Show("Unable to read the Exchange Agent configuration. This could be an access " +
                        "rights problem or the machine might be missing some required components. Check if you are able " +
                        "to run the MS Exchange Command Shell cmdlet:\r\n" +
                        "Get-TransportAgent\r\n\r\n" +
                        "If this succeeds try re-installing ZaldeRia Message Recall.\r\n\r\n" +
                        "For further assistance contact Support on support@vendor.example",
                        CNST.STR_DIAG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;

                case MSGRCALL_DIAG.BROKEN:
                    MessageBox.Show("Missing required ZaldeRia Message Recall components. " +
                        "Some of the ZaldeRia Message Recall components are not correctly installed. " +
                        "Please re-install.\r\n\r\n" +
                        "For further assistance contact Support on support@vendor.example",
                        CNST.STR_DIAG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }

            string sPickUp = "";
            string sReplay = "";
            if (!ex.ReadPickupPath(ref sPickUp, ref sReplay))
            {
                MessageBox.Show("Unable to read the Transport Agent Pickup/Replay Directory path. This could be an access " +
                    "rights problem or the machine might be missing some required components. Check if you are able " +
                    "to run the MS Exchange Command Shell cmdlet:\r\n" +
                    "Get-TransportAgent\r\n\r\n" +
                    "For further assistance contact Support on support@vendor.example",
                    CNST.STR_DIAG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // The pickup path fills format argument 0 and the replay path argument 1.
                MessageBox.Show(string.Format(CNST.STR_DIAG_PICKUP_OK, sPickUp, sReplay),
                    CNST.STR_DIAG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            string sOWA = "";
            if (!ex.ReadOWADir(ref sOWA))
            {
                MessageBox.Show("Unable to read the OWA Virtual Directory path. This could be an access " +
                    "rights problem or the machine might be missing some required components. Check if you are able " +
                    "to run the MS Exchange Command Shell cmdlet:\r\n" +
                    "Get-OwaVirtualDirectory\r\n\r\n" +
                    "For further assistance contact Support on support@vendor.example",
                    CNST.STR_DIAG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // The OWA directory path fills format argument 0.
                MessageBox.Show(string.Format(CNST.STR_DIAG_OWADIR_OK, sOWA),
                    CNST.STR_DIAG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return 0;
        }
    }
}
