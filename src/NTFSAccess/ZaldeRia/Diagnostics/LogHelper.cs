namespace ZaldeRia.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Defines the possible log entry types.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// The following is a <b>CRITICAL</b> (fatal) report.
        /// </summary>
        EVVINOR_CRI = 1,

        /// <summary>
        /// The following is an <b>ERROR</b> report.
        /// </summary>
        EVVINOR_ERR,

        /// <summary>
        /// The following is a <b>WARNING</b>.
        /// </summary>
        EVVINOR_WRN,

        /// <summary>
        /// The following is an <b>INFORMATION</b> report.
        /// </summary>
        EVVINOR_INF
    }

    /// <summary>
    /// Defines the LogHelper class, which writes reports to a log-file.
    /// </summary>
    public class LogHelper
    {
        #region Variables
        #region const
        /// <summary>
        /// Defines the critical signature of a log file.
        /// </summary>
        private const string EVVINOR_CRITICAL_SIG = "Critical Log Entries";

        private const string EVVINOR_DIAG_DIR = "diagnostics";         // Name of the diagnostics directory
        /// <summary>
        /// 20 MB, the normal roll-over size used until a critical or error entry is written.
        /// </summary>
        private const long EVVINOR_DEF_LOGSIZE = 20971520;             // Default log size = 20 MB
        /// <summary>
        /// Extra room allowed after the first critical or error entry: the file may grow about 1 MB
        /// more, never past m_MaxSz, before it is rolled.
        /// </summary>
        private const long EVVINOR_CRI_LOGSIZE = 1048576;              // Critical log size = 1 MB
        #endregion

        /// <summary>
        /// Contains the log-file s path.
        /// </summary>
        private string m_logFile;

        /// <summary>
        /// Internal error based on StartNewFile and will be written to the log in the next occasion.
        /// </summary>
        private string m_NewFileErr;                                // Internal error based on StartNewFile and will be written to the log in the next occasion.

        /// <summary>
        /// Number of logging failures.
        /// </summary>
        private int m_iFailCnt;

        /// <summary>
        /// Toggles logger operation on/off.
        /// </summary>
        private bool m_bOn;

        /// <summary>
        /// When activated defines the block size of critical reports. 0 means no critical reports found so far.
        /// </summary>
        private long m_CriSz;                                   // Not 0, when critical reports found in file. Then defines the block size of critical log-file entries.

        /// <summary>
        /// Maximum size of a log file.
        /// </summary>
        private long m_MaxSz = EVVINOR_DEF_LOGSIZE;

        /// <summary>
        /// Lock object for concurrent access.
        /// </summary>
        private object m_fileLock = new object();

        #endregion

        #region Ctor-Dtor
        /// <summary>
        /// Leaves m_logFile null, so LogMessage drops every message until Init succeeds.
        /// </summary>
        public LogHelper()
        {
        }

        /// <summary>
        /// Creates a new LogHelper that <b>is initialized</b>.
        /// </summary>
        /// <param name="spath">The log file path.</param>
        /// <param name="bMod"><see langword="true"/>, if filename should be modified.</param>
        /// <param name="bEnabled"><see langword="true"/>, if logger should be enabled for logging.</param>
        public LogHelper(string spath, bool bMod, bool bEnabled)
        {
            if (Init(spath, bMod))
            {
                // Init already turns logging on; bEnabled only applies when Init succeeded, so
                // false keeps an initialized logger silent.
                m_bOn = bEnabled;
            }
        }

        #endregion

        /// <summary>
        /// Initialize the LogHelper with the filename provided.
        /// </summary>
        /// <param name="spath">The full or relative path to log file.</param>
        /// <param name="bMod"><see langword="true"/>, if filename should be modified.</param>
        /// <returns><see langword="true"/>, if success for logging. Otherwise <see langword="false"/> and you should retry after a while.</returns>
        /// <remarks>
        /// The <paramref name="bMod"/> argument should equal to <see langword="true"/> for default initialization.
        /// </remarks>
        public bool Init(string spath, bool bMod)
        {
            // Clear state first so a failed Init leaves the logger off.
            m_logFile = null;
            m_bOn = false;
            if (spath == null || spath.Length == 0)
            {
                return false;
            }

            // With bMod, a "diagnostics" folder beside the given file is used only if it already
            // exists; it is never created here.
            if (bMod)
            {
                // Find dir part from spath argument
                string sdiag = Path.Combine(Path.GetDirectoryName(spath), EVVINOR_DIAG_DIR);
                if (Directory.Exists(sdiag))
                {
                    spath = sdiag + "\\" + Path.GetFileName(spath);
                }

                // A dot fourth from the end means a three-letter extension, which is swapped for
                // "log" (the dot is kept): "NTFSAccess.exe" -> "NTFSAccess.log". Any other name
                // gets ".log" appended.
                if (spath.Length > 4 && spath[spath.Length - 4] == '.')
                {
                    m_logFile = spath.Remove(spath.Length - 3) + "log";
                }
                else
                {
                    m_logFile = spath + ".log";
                }
            }
            else
            {
                m_logFile = spath;
            }

            // Call initialization of Critical State
            InitCriticalState();

            m_bOn = true;

            return true;
        }

        /// <summary>
        /// If an existing log starts with the critical signature, its limit becomes current length
        /// + 1 MB, capped at m_MaxSz: a 3 MB file gives 4 MB. Init ignores the result.
        /// </summary>
        private bool InitCriticalState()
        {
            string sLine = null;

            bool bReturn = false;
            m_CriSz = 0;

            try
            {
                // No file yet: m_CriSz stays 0 and the normal limit applies.
                if (!File.Exists(m_logFile)) { return false; }

                using (StreamReader sr = File.OpenText(m_logFile))
                {
                    // An empty file gives a null line; the exception this causes below is
                    // swallowed and m_CriSz stays 0.
                    sLine = sr.ReadLine();
                    sr.Close();
                }

                // Check critical sign
                if (sLine.StartsWith(EVVINOR_CRITICAL_SIG, StringComparison.CurrentCultureIgnoreCase))
                {
                    FileInfo fi = new FileInfo(m_logFile);

                    m_CriSz = fi.Length + EVVINOR_CRI_LOGSIZE;
                    if (m_CriSz > m_MaxSz)
                    {
                        m_CriSz = m_MaxSz;
                    }
                }
            }
            catch (Exception)
            {
                ;
            }

            return bReturn;
        }

        #region Properties and accessors

        /// <summary>
        /// Gets or sets a value whether logging is enabled or not.
        /// </summary>
        /// <value><see langword="true"/>, if enabled.</value>
        public bool Enable
        {
            get { return m_bOn; }
            set { m_bOn = value; }
        }

        #endregion

        /// <summary>
        /// Logs a message to the log file using thread-synchronization.
        /// </summary>
        /// <param name="type">Type of the log entry.</param>
        /// <param name="sReport">The message to be logged.</param>
        public void LogMessage(LogType type, string sReport)
        {
            // No file or disabled: the message is dropped silently.
            if (m_logFile == null || !m_bOn) { return; }

            // Serializes writers that share this instance only.
            lock (m_fileLock)
            {
                try
                {
                    long lPos = 0;
                    bool bDoNewFile = false;

                    DateTime now = DateTime.Now;

                    // Prefix fields: DD-MM-YYYY, hh:mm:ss, milliseconds, then process id and
                    // managed thread id as 8 hex digits each.
                    string spref = String.Format("{0:00}-{1:00}-{2:0000},{3:00}:{4:00}:{5:00},{6:000},{7:X8},{8:X8},",
                        now.Day, now.Month, now.Year, now.Hour, now.Minute, now.Second, now.Millisecond,
                        Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId);

                    if (!File.Exists(m_logFile)) { File.CreateText(m_logFile).Close(); }
                    using (StreamWriter sw = File.AppendText(m_logFile))
                    {
                        // Write a pending StartNewFile error
                        if (m_NewFileErr != null)
                        {
                            sw.Write(spref);
                            // A pending roll-over error is written once, ahead of the current
                            // message, then cleared.
                            sw.WriteLine(LogTyp(LogType.EVVINOR_WRN) + "\"EXCEPTION in StartNewFile(): " + m_NewFileErr + "\"");

                            m_NewFileErr = null;
                        }

                        // Write the requested message
                        sw.Write(spref);
                        sw.WriteLine("\"" + LogTyp(type) + sReport + "\"");

                        // After appending, the position equals the file size. The limit is checked
                        // only after writing, so a file can pass it by the last message plus the
                        // marker line.
                        lPos = sw.BaseStream.Position;
                        if (lPos >= SizeLimit())
                        {
                            bDoNewFile = true;

                            sw.Write(spref);
                            sw.WriteLine(LogTyp(LogType.EVVINOR_INF) + "\"-----File Size Limit Reached-----\"");
                        }

                        sw.Flush();
                        sw.Close();
                    }

                    // Only CRI and ERR (values 1 and 2) mark the file, and only the first time,
                    // while m_CriSz is 0.
                    if (m_CriSz == 0 && type <= LogType.EVVINOR_ERR)
                    {
                        // Not critical reports yet, but this is one, then mark file

                        byte[] bEntries = File.ReadAllBytes(m_logFile);
                        using (FileStream fs = File.Open(m_logFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        {
                            ASCIIEncoding asciiEncoding = new ASCIIEncoding();

                            // Written at offset 0 as a line of its own (20-character signature
                            // plus CRLF), followed by the entries. InitCriticalState expects it at
                            // the start of the first line.
                            fs.Write(asciiEncoding.GetBytes(EVVINOR_CRITICAL_SIG + "\r\n"), 0, EVVINOR_CRITICAL_SIG.Length + 2);
                            fs.Write(bEntries, 0, bEntries.Length);
                            fs.Flush();
                            fs.Close();
                        }

                        // Set iCriSz limit
                        if (lPos > 0)
                        {
                            // Limit = min(m_MaxSz, size + 1 MB): a 5 MB file rolls at 6 MB, a 19.5
                            // MB file at 20 MB.
                            m_CriSz = m_MaxSz < lPos + EVVINOR_CRI_LOGSIZE ? m_MaxSz : lPos + EVVINOR_CRI_LOGSIZE;
                        }
                        else
                        {
                            m_CriSz = EVVINOR_CRI_LOGSIZE;
                        }
                    }

                    // Rolled only after the writer is closed and the file is marked, so the moved
                    // file includes the limit line and the signature.
                    if (bDoNewFile)
                    {
                        StartNewFile();
                    }

                    // Only consecutive failures count toward the disable threshold.
                    m_iFailCnt = 0;
                }
                catch (Exception)
                {
                    ++m_iFailCnt;
                    // More than 50 consecutive failures turn logging off until Enable is set or
                    // Init is called again.
                    if (m_iFailCnt > 50)
                    {
                        m_bOn = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the maximum log file size.
        /// </summary>
        /// <returns>Large integer denoting the maximum log file size.</returns>
        private long SizeLimit()
        {
            return (m_CriSz > 0 ? m_CriSz : m_MaxSz);
        }

        private string LogTyp(LogType type)
        {
            // Also the result for values outside the enum.
            string sout = "INF: ";

            switch (type)
            {
                case LogType.EVVINOR_CRI: sout = "CRI: "; break;
                case LogType.EVVINOR_ERR: sout = "ERR: "; break;
                case LogType.EVVINOR_WRN: sout = "WRN: "; break;
                case LogType.EVVINOR_INF: sout = "INF: "; break;
            }

            return sout;
        }


        /// <summary>
        /// With the help of file name m_logFile, starts a new log file.
        /// </summary>
        private void StartNewFile()
        {
            // Files with critical entries are kept as "<log>_err1.log", "_err2.log", … using the
            // first free number. Other files replace the single "<log>_old.log".
            long lErr = 0;
            string serr = null;

            if (m_logFile == null || !m_bOn) { return; }
            m_NewFileErr = null;

            try
            {
                if (m_CriSz > 0)
                {
                    // If critical log entries found, then do not destroy them, but move to new subfile
                    do
                    {
                        ++lErr;
                        serr = m_logFile + "_err" + lErr.ToString() + ".log";
                    }
                    while (File.Exists(serr));
                }
                else
                {
                    // Not critical messages, just destroy the content for now.
                    serr = m_logFile + "_old.log";
                    // File.Move fails if the target exists, so the old copy goes first.
                    if (File.Exists(serr)) { File.Delete(serr); }
                }

                // Move current file with da short err name.
                File.Move(m_logFile, serr);

                // Set critical size to 0
                m_CriSz = 0;
            }
            catch (Exception ex)
            {
                // The rethrow adds 1 more in LogMessage, so 11 per failed roll-over. Since the
                // file stays over its limit, every message retries, and five failures in a row
                // (55) disable logging.
                m_iFailCnt += 10;              // Obvious fatal error, so 10 kicks
                // Logged as a warning at the start of the next LogMessage.
                m_NewFileErr = ex.Message;

                // Re-throw the exception for less obvious duplicate cause
                throw ex;
            }
        }
    }
}
