/*
 * Grants, revokes or lists directory access for the built-in NETWORK SERVICE account from the
 * command line. Main reads an operation and a path, calls the matching NTFSAccessControl method,
 * and returns that method's 0 or 1 as the process exit code. Each operation method fills an out
 * error text, which Main shows in a message box on failure. Each method also writes begin and
 * ready lines to a log file next to the executable. The log is kept by a LogHelper built from the
 * assembly location.
 */
namespace NTFSAccess {
    using System;
    using System.Windows.Forms;
    using System.Windows;
    using System.Reflection;

    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;

    using ZaldeRia.Diagnostics;

    /// <summary>
    /// Holds the entry point, the message texts, and the helper that edits directory security.
    /// </summary>
    static class Program {

        /// <summary>
        /// Application internal messages about status and user visible messages.
        /// </summary>
        private static class QCONST {
            /// <summary>
            /// Shown when the arguments do not match any operation, including a wrong argument
            /// count.
            /// </summary>
            public const string AppUsage = "USAGE:\r\nNTFSAccess.exe <operation> <path>\r\n<operation> - /add | /remove | /trace\r\n";

            public const string AppName = @"ZaldeRia Installation";

            /// <summary>
            /// Joins the fixed error text to the exception message, so the dialog shows both parts
            /// separated by a blank line.
            /// </summary>
            public const string ERRDetails = "\r\n\r\nError Details: ";

            public const string ERRNotFound = @"ERROR: Directory/File/Registry Key not found.";

            public const string ERRTraceSecurity = @"ERROR: On retrieving directory security information. Make sure this machine is part of a Windows 2003 (or later) domain.";

            public const string ERRAddSecurity = @"Error: On adding directory access rights. Make sure this machine is part of a Windows 2003 (or later) domain. This application may experience problems on accessing the local storage.";

            public const string ERRRemoveSecurity = @"ERROR: On removing directory access rights. Make sure this machine is part of a Windows 2003 (or later) domain.";
        }

        /// <summary>
        /// Main program - entry point
        /// </summary>
        [STAThread]
        static int Main(string[] args) {
            // Stays 0 only if an operation succeeds; usage errors and failed operations set it to
            // 1.
            int res = 0;
            string sres = "";

            // NTFS Access control instance
            NTFSAccessControl ac = new NTFSAccessControl();

            // Read, write, append, execute, attribute and permission-read rights. Delete,
            // change-permissions and take-ownership rights are not in this set.
            FileSystemRights rights = FileSystemRights.ReadData |
                FileSystemRights.WriteData |
                FileSystemRights.AppendData |
                FileSystemRights.ReadExtendedAttributes |
                FileSystemRights.WriteExtendedAttributes |
                FileSystemRights.ExecuteFile |
                FileSystemRights.ReadAttributes |
                FileSystemRights.WriteAttributes |
                FileSystemRights.ReadPermissions;

            // Exactly two arguments are required. The operation matches case-insensitively with
            // either a "/" or "-" prefix, so "-TRACE" works like "/trace".
            if (args.Length == 2 && (string.Compare(args[0], "/trace", true) == 0 || string.Compare(args[0], "-trace", true) == 0)) {
                res = ac.TraceDirectorySecurity(args[1], out sres);
            } else if (args.Length == 2 && (string.Compare(args[0], "/add", true) == 0 || string.Compare(args[0], "-add", true) == 0)) {
                // Add and remove receive the same rights mask and Allow type, so /remove targets
                // exactly what /add granted.
                res = ac.AddDirectorySecurity(args[1], rights, AccessControlType.Allow, out sres);
            } else if (args.Length == 2 && (string.Compare(args[0], "/remove", true) == 0 || string.Compare(args[0], "-remove", true) == 0)) {
                res = ac.RemoveDirectorySecurity(args[1], rights, AccessControlType.Allow, out sres);
            } else {
                // Show a usage message
                sres = QCONST.AppUsage;
                // Uses the same code as a failed operation, so the usage text reaches the error
                // dialog below.
                res = 1;
            }

            // A successful run shows nothing; trace results go only to the log file.
            if (res == 1) {
                MessageBox.Show(sres, QCONST.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The exit code lets a calling installer tell success (0) from failure (1).
            return res;
        }

        /// <summary>
        /// Return the .net module s file path, if any.
        /// </summary>
        /// <returns>Path if success, null otherwise.</returns>
        public static string ModuleFileName() {
            // Null is returned both when the lookup throws and when no location is available.
            // LogHelper then leaves logging off.
            string fpath = null;
            try {
                // LogHelper turns this into a log path: "C:\App\NTFSAccess.exe" becomes
                // "C:\App\NTFSAccess.log". If a "diagnostics" subfolder exists, the log goes
                // inside it instead.
                fpath = Assembly.GetExecutingAssembly().Location;
            } catch (Exception) {
                fpath = null;
            }
            return fpath;
        }


        /// <summary>
        /// Provide NETWORK SERVICE access to the specified directory.
        /// </summary>
        private class NTFSAccessControl {
            /// <summary>
            /// Created per instance. If the path is null, Init fails and every LogMessage call
            /// returns without writing.
            /// </summary>
            private LogHelper m_log = new LogHelper(ModuleFileName(), true, true);

            public int TraceDirectorySecurity(string FileName, out string sErr) {
                int res = 0;

                m_log.LogMessage(LogType.EVVINOR_INF, "Begin TraceDirectorySecurity('" + FileName + "')");

                try {
                    // Set to 1 before any work, so any exception leaves a failure result. Only
                    // completing the try sets 0.
                    res = 1;
                    sErr = "";

                    // The drive is taken from the first character, so "C:\data" gives "C". An
                    // empty path or a path without a drive letter throws here and is reported
                    // through the general catch.
                    DriveInfo di = new DriveInfo(FileName[0].ToString());
                    m_log.LogMessage(LogType.EVVINOR_INF, "Format:      " + di.DriveFormat);


                    // Create a new DirectoryInfo object.
                    DirectoryInfo dInfo = new DirectoryInfo(FileName);

                    // Get a DirectorySecurity object that represents the 
                    // current security settings.
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();

                    // Log every FileSystemAccessRule of the directory
                    foreach (FileSystemAccessRule rule in dSecurity.GetAccessRules(true, true, typeof(NTAccount))) {
                        // Blank lines bracket each rule so entries stay readable in the log.
                        m_log.LogMessage(LogType.EVVINOR_INF, "");
                        // Rules are requested as NTAccount, so identities appear as account names
                        // rather than SIDs. Both explicit and inherited rules are listed.
                        m_log.LogMessage(LogType.EVVINOR_INF, "Name:        " + rule.IdentityReference.Value);
                        m_log.LogMessage(LogType.EVVINOR_INF, "Inheritance: " + rule.InheritanceFlags);
                        m_log.LogMessage(LogType.EVVINOR_INF, "IsInherited: " + rule.IsInherited);
                        m_log.LogMessage(LogType.EVVINOR_INF, "Propagation: " + rule.PropagationFlags);
                        m_log.LogMessage(LogType.EVVINOR_INF, "ControlType: " + rule.AccessControlType);
                        m_log.LogMessage(LogType.EVVINOR_INF, "Rights:      " + rule.FileSystemRights);
                        m_log.LogMessage(LogType.EVVINOR_INF, "");
                    }

                    res = 0;

                } catch (System.IO.DirectoryNotFoundException e) {
                    // A missing directory gets the not-found text and no error log lines, unlike
                    // other exceptions.
                    sErr = QCONST.ERRNotFound + QCONST.ERRDetails + e.Message;
                } catch (System.Exception e) {
                    sErr = QCONST.ERRTraceSecurity + QCONST.ERRDetails + e.Message;

                    // The exception type is logged only here, to help diagnose trace failures.
                    m_log.LogMessage(LogType.EVVINOR_ERR, "Exception Type: " + e.GetType().ToString());
                    m_log.LogMessage(LogType.EVVINOR_ERR, "Exception Message: " + e.Message);
                    if (e.InnerException != null)
                        m_log.LogMessage(LogType.EVVINOR_ERR, "INNER Exception: " + e.InnerException.Message);
                } finally {
                    // Runs on every path, so the log always records the final 0 or 1.
                    m_log.LogMessage(LogType.EVVINOR_INF, "Ready TraceDirectorySecurity() = " + res);
                }

                return res;
            }

            /// <summary>
            /// Adds an allow or deny rule for NETWORK SERVICE to the directory's current rules. The
            /// changed set is then written back.
            /// </summary>
            public int AddDirectorySecurity(string FileName, FileSystemRights Rights, AccessControlType ControlType, out string sErr) {
                int res = 0;

                m_log.LogMessage(LogType.EVVINOR_INF, "Begin AddDirectorySecurity('" + FileName + "')");
                try {
                    // Same failure default as in the trace method. The rule is added only in
                    // memory until SetAccessControl succeeds.
                    res = 1;
                    sErr = "";

                    // Create a new DirectoryInfo object.
                    DirectoryInfo dInfo = new DirectoryInfo(FileName);

                    // Get a DirectorySecurity object that represents the 
                    // current security settings.
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();

                    // Add the FileSystemAccessRule to the security settings. 
                    SecurityIdentifier networkServiceSID = new System.Security.Principal.SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null); dSecurity.AddAccessRule(new FileSystemAccessRule(networkServiceSID, Rights, ControlType));

                    // Set the new access settings.
                    dInfo.SetAccessControl(dSecurity);

                    // Reached only after SetAccessControl has written the changed rules to disk.
                    res = 0;
                } catch (System.IO.DirectoryNotFoundException e) {
                    sErr = QCONST.ERRNotFound + QCONST.ERRDetails + e.Message;
                } catch (System.Exception e) {
                    sErr = QCONST.ERRAddSecurity + QCONST.ERRDetails + e.Message;


                    // Unlike the trace method, only the message is logged here, not the exception
                    // type.
                    m_log.LogMessage(LogType.EVVINOR_ERR, "Exception: " + e.Message);
                    if (e.InnerException != null)
                        m_log.LogMessage(LogType.EVVINOR_ERR, "INNER Exception: " + e.InnerException.Message);
                } finally {
                    m_log.LogMessage(LogType.EVVINOR_INF, "Ready AddDirectorySecurity() = " + res);
                }

                return res;
            }


            /// <summary>
            /// Reads the directory's rules, removes the NETWORK SERVICE rights given, and writes
            /// the rules back.
            /// </summary>
            public int RemoveDirectorySecurity(string FileName, FileSystemRights Rights, AccessControlType ControlType, out string sErr) {
                int res = 0;
                m_log.LogMessage(LogType.EVVINOR_INF, "Begin RemoveDirectorySecurity('" + FileName + "')");
                try {
                    res = 1;
                    sErr = "";

                    // Create a new DirectoryInfo object.
                    DirectoryInfo dInfo = new DirectoryInfo(FileName);

                    // Get a DirectorySecurity object that represents the 
                    // current security settings.
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();

                    // Remove the FileSystemAccessRule 
                    SecurityIdentifier networkServiceSID = new System.Security.Principal.SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null); dSecurity.RemoveAccessRule(new FileSystemAccessRule(networkServiceSID, Rights, ControlType));

                    // Set the new access settings.
                    dInfo.SetAccessControl(dSecurity);

                    // RemoveAccessRule's result is not checked. A directory with no matching rule
                    // still returns 0.
                    res = 0;
                } catch (System.IO.DirectoryNotFoundException e) {
                    sErr = QCONST.ERRNotFound + QCONST.ERRDetails + e.Message;
                } catch (System.Exception e) {
                    // Permission or identity errors while reading or writing the rules land here
                    // with the remove-specific text.
                    sErr = QCONST.ERRRemoveSecurity + QCONST.ERRDetails + e.Message;

                    m_log.LogMessage(LogType.EVVINOR_ERR, "Exception: " + e.Message);
                    if (e.InnerException != null)
                        m_log.LogMessage(LogType.EVVINOR_ERR, "INNER Exception: " + e.InnerException.Message);
                } finally {
                    m_log.LogMessage(LogType.EVVINOR_INF, "Ready RemoveDirectorySecurity() = " + res);
                }

                // Gives Main the 0 or 1 that becomes the exit code.
                return res;
            }
        }

    }
}
