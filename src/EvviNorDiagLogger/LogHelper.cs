/*
 * Appends timestamped, typed lines to one text log and rotates the log when it grows too large.
 * Init works out the log path and reads the file's first line to restore critical mode. LogMessage
 * writes under a lock. The first error-level entry switches a file into critical mode by
 * prepending a signature line. StartNewFile runs once the size limit is hit. Critical mode
 * replaces the 20 MByte limit with the size at the switch plus 1 MByte, capped at 20 MByte, and
 * makes rotation keep numbered copies instead of one overwritten backup. The fields m_CriSz,
 * m_NewFileErr and m_iFailCnt carry state from one call to the next.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;

namespace ZaldeRia.Diagnostics
{
    public class LogHelper
    {
        /// <summary>
        /// InitCriticalState compares the start of the first line against this text, ignoring case,
        /// and a file entering critical mode gets it written verbatim as its first line.
        /// </summary>
        const string EVVINOR_CRITICAL_SIG = "Critical Log Entries";
        /// <summary>
        /// Subfolder tried next to the module path; when it exists, the log is placed inside it.
        /// </summary>
        const string EVVINOR_DIAG_DIR = "diagnostics";
        const long EVVINOR_DEF_LOGSIZE = 20971520; // 20 MByte
        const long EVVINOR_CRI_LOGSIZE = 1048576;  // 1 MByte

        /// <summary>
        /// Full log path, null until Init succeeds; every write returns early while it is null.
        /// </summary>
        private string m_logFile = null;
        /// <summary>
        /// Message from a failed rename in StartNewFile, held until the next LogMessage writes it
        /// as a warning line and clears it.
        /// </summary>
        private string m_NewFileErr = null;
        private Object m_fileLock = new Object();
        /// <summary>
        /// Count of consecutive failed writes; each successful write resets it to zero, and once it
        /// passes 50 logging switches itself off.
        /// </summary>
        private int m_iFailCnt;
        private bool m_bOn;

        /// <summary>
        /// Size limit while in critical mode, or zero outside it; SizeLimit falls back to m_MaxSz
        /// whenever this is not positive.
        /// </summary>
        private long m_CriSz = 0;
        private long m_MaxSz = EVVINOR_DEF_LOGSIZE;

        public LogHelper()
        {
        }

        /// <summary>
        /// Logging is turned on only if Init succeeds, and bEnabled then overrides the true that
        /// Init set.
        /// </summary>
        public LogHelper(string spath, bool bMod, bool bEnabled)
        {
            if (Init(spath, bMod))
            {
                m_bOn = bEnabled;
            }
        }

        /// <summary>
        /// With bMod the path is treated as a module path and turned into a .log file beside it;
        /// otherwise it is used as the log path unchanged. A null or empty path returns false and
        /// leaves logging off.
        /// </summary>
        public bool Init(string spath, bool bMod)
        {
            m_logFile = null;
            m_bOn = false;

            if ((spath == null) || (spath.Length == 0))
            {
                return false;
            }

            if (bMod)
            {
                string sDir = Path.Combine(Path.GetDirectoryName(spath), EVVINOR_DIAG_DIR);
                if (Directory.Exists(sDir))
                {
                    // For example, "C:\app\Inst.exe" becomes "C:\app\diagnostics\Inst.exe" when
                    // that folder exists.
                    spath = sDir + "\\" + Path.GetFileName(spath);
                }

                // A dot fourth from the end marks a three-letter extension to swap: "Inst.exe"
                // keeps "Inst." and gains "log". A name like "Inst.ps" has 't' in that spot, so it
                // becomes "Inst.ps.log".
                if ((spath.Length > 4) && (spath[spath.Length - 4] == (char)'.'))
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

            // Critical state is restored before logging is turned on, so the first write after a
            // restart already uses the right size limit.
            InitCriticalState();

            m_bOn = true;
            return true;
        }

        /// <summary>
        /// If the existing log's first line starts with the signature, the limit becomes its length
        /// plus 1 MByte, capped at m_MaxSz. An 18,000,000-byte file gives 19,048,576, and a
        /// 20,000,000-byte file is capped at 20,971,520. A missing file or a read error leaves the
        /// limit at zero.
        /// </summary>
        private bool InitCriticalState()
        {
            bool bRes = false;
            string sBuf = null;

            m_CriSz = 0;

            try
            {
                if (!File.Exists(m_logFile))
                    return (false);

                using (StreamReader sr = File.OpenText(m_logFile))
                {
                    sBuf = sr.ReadLine();
                    sr.Close();
                }

                if (sBuf.StartsWith(EVVINOR_CRITICAL_SIG, StringComparison.CurrentCultureIgnoreCase))
                {
                    FileInfo fi = new FileInfo(m_logFile);
                    m_CriSz = fi.Length + EVVINOR_CRI_LOGSIZE;
                    if (m_CriSz > m_MaxSz)
                    {
                        m_CriSz = m_MaxSz;
                    }
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }

            return bRes;
        }

        /// <summary>
        /// Only toggles writing and leaves the path alone, so setting it true does nothing until
        /// Init has set a path.
        /// </summary>
        public bool Enable
        {
            get
            {
                return m_bOn;
            }
            set
            {
                m_bOn = value;
            }
        }

        /// <summary>
        /// All file work runs inside m_fileLock, so concurrent callers on one instance are
        /// serialised. Exceptions never escape; each one counts toward the failure limit.
        /// </summary>
        public void LogMessage(LogType type, string sReport)
        {
            if ((m_logFile == null) || (m_bOn == false))
                return;

            lock (m_fileLock)
            {
                try
                {
                    long lSize = 0;
                    bool bNewFile = false;
                    DateTime dtn = DateTime.Now;
                    // Prefix of every line: day-month-year, the time with milliseconds, then the
                    // process ID and managed thread ID as eight hex digits, each field followed by
                    // a comma.
                    string sDateTime = string.Format("{0:00}-{1:00}-{2:0000},{3:00}:{4:00}:{5:00},{6:000},{7:X8},{8:X8},", dtn.Day, dtn.Month, dtn.Year, dtn.Hour, dtn.Minute, dtn.Second, dtn.Millisecond, Process.GetCurrentProcess().Id, Thread.CurrentThread.ManagedThreadId);

                    if (!File.Exists(m_logFile))
                    {
                        File.CreateText(m_logFile).Close();
                    }

                    using (StreamWriter sw = File.AppendText(m_logFile))
                    {
                        // A rename failure left by the previous call is reported first, just
                        // before the entry that follows it.
                        if (m_NewFileErr != null)
                        {
                            sw.Write(sDateTime);
                            sw.WriteLine(LogTyp(LogType.EVVINOR_WRN) + "\"EXCEPTION in StartNewFile(): " + m_NewFileErr + "\"");
                            m_NewFileErr = null;
                        }

                        sw.Write(sDateTime);
                        sw.WriteLine(("\"" + LogTyp(type) + sReport + "\""));

                        // The underlying stream's position after appending is used as the file
                        // size and compared with the active limit.
                        lSize = sw.BaseStream.Position;
                        // The entry that crosses the limit stays in the file, followed by a marker
                        // line; the rotation itself waits until the writer is closed.
                        if (lSize >= SizeLimit())
                        {
                            bNewFile = true;
                            sw.Write(sDateTime);
                            sw.WriteLine(LogTyp(LogType.EVVINOR_INF) + "\"-----File Size Limit Reached-----\"");
                        }

                        sw.Flush();
                        sw.Close();
                    }

                    // ERR or CRI reported but file is out of critical handling
                    if ((m_CriSz == 0) && (type <= LogType.EVVINOR_ERR))
                    {

                        // The signature line is written before the entries. It is what
                        // InitCriticalState looks for after a restart, so critical mode survives
                        // a new process.
                        byte[] bEntries = File.ReadAllBytes(m_logFile);
                        // Reopening at position 0, then writing the signature and all bytes read
                        // before, pushes the old content down. With the 20-character signature
                        // plus CRLF, a 1,000-byte file becomes 1,022 bytes. FileShare.None keeps
                        // other openers out during the rewrite.
                        using (FileStream fstr = File.Open(m_logFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        {
                            ASCIIEncoding encASCII = new ASCIIEncoding();

                            fstr.Write(encASCII.GetBytes(EVVINOR_CRITICAL_SIG + "\r\n"), 0, EVVINOR_CRITICAL_SIG.Length + 2);
                            fstr.Write(bEntries, 0, bEntries.Length);
                            fstr.Flush();
                            fstr.Close();
                        }

                        if (lSize > 0)
                        {
                            // The limit is the size before the signature plus 1 MByte, capped at
                            // m_MaxSz: lSize 500,000 gives 1,548,576, and lSize 20,000,000 gives
                            // 20,971,520.
                            m_CriSz = (m_MaxSz < (lSize + EVVINOR_CRI_LOGSIZE)) ? m_MaxSz : lSize + EVVINOR_CRI_LOGSIZE;
                        }
                        else
                        {
                            m_CriSz = EVVINOR_CRI_LOGSIZE;
                        }
                    }

                    // Rotation runs after the critical check, so a file that turns critical on the
                    // entry that filled it is archived under a numbered _err name.
                    if (bNewFile)
                    {
                        StartNewFile();
                    }
                    m_iFailCnt = 0;
                }
                catch (Exception e)
                {
                    e.ToString();
                    m_iFailCnt++;

                    // A failed rename adds 10 in StartNewFile plus 1 here, so five failed
                    // rotations in a row (55) turn logging off until Enable or Init turns it back
                    // on.
                    if (m_iFailCnt > 50)
                    {
                        m_bOn = false;
                    }
                }
            }
        }

        private long SizeLimit()
        {
            if (m_CriSz <= 0)
            {
                return m_MaxSz;
            }
            return m_CriSz;
        }

        /// <summary>
        /// Any value not listed falls back to "INF: ".
        /// </summary>
        private string LogTyp(LogType type)
        {
            string sTyp = "INF: ";
            switch (type)
            {
                case LogType.EVVINOR_CRI:
                    sTyp = "CRI: ";
                    break;

                case LogType.EVVINOR_ERR:
                    sTyp = "ERR: ";
                    break;

                case LogType.EVVINOR_WRN:
                    sTyp = "WRN: ";
                    break;

                case LogType.EVVINOR_INF:
                    sTyp = "INF: ";
                    break;
            }

            return sTyp;
        }

        /// <summary>
        /// Renames the full log out of the way; the next LogMessage then creates a fresh file. In
        /// critical mode "app.log" moves to the first unused name of "app.log_err1.log",
        /// "app.log_err2.log" and so on, so every critical file is kept. Otherwise it replaces the
        /// single "app.log_old.log". m_CriSz is cleared so the next file starts under the normal
        /// limit.
        /// </summary>
        private void StartNewFile()
        {
            long lInd = 0;
            string sNewFile = null;

            if ((m_logFile == null) || (m_bOn == false))
                return;

            m_NewFileErr = null;
            try
            {
                if (m_CriSz > 0)
                {
                    do
                    {
                        lInd++;
                        sNewFile = m_logFile + "_err" + lInd.ToString() + ".log";
                    }
                    while (File.Exists(sNewFile));
                }
                else
                {
                    sNewFile = m_logFile + "_old.log";
                    if (File.Exists(sNewFile))
                    {
                        File.Delete(sNewFile);
                    }
                }
                File.Move(m_logFile, sNewFile);
                m_CriSz = 0;
            }
            catch (Exception ex)
            {
                // The failure is kept for the next LogMessage and rethrown, so the caller's catch
                // counts it as well.
                m_iFailCnt += 10;
                m_NewFileErr = ex.Message;
                throw (ex);
            }
        }
    }
}
