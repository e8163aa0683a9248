/*
 * Keeps a small pool of open connections to one password-protected SQL Server Compact database
 * file, creating the file and its two tables when the file is missing. Init sets the path and
 * password, which every connection string is built from, and each public operation does nothing
 * while the pool is not initialized. Callers borrow connections with NewConn and must return them
 * with FreeConn. All shared state is guarded by one lock, and Close disposes every tracked
 * connection and clears the settings.
 */
using System;
using System.IO;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using ZaldeRia.Diagnostics;


    namespace ZaldeRia.MsgRecall.Agents
    {
    class SQLCePool
    {
        /// <summary>
        /// Upper bound on tracked connections; NewConn still opens more under load, but those are
        /// never pooled.
        /// </summary>
        private const int MAX_CONN = 10;
        private string m_sDBPass;
        private string m_sDBPath;
        private bool m_bInit;
        private object m_theLock = new object();
        /// <summary>
        /// Maps each tracked connection to whether it is idle (true) or currently handed out by
        /// NewConn (false).
        /// </summary>
        private Dictionary<SqlCeConnection, bool> m_connSet = new Dictionary<SqlCeConnection, bool>();
        public SQLCePool()
        {
            Reset();
        }
        public SQLCePool(string sDBPath, bool bMod, string sDBPass)
        {
            Reset();
            // A failed Init is logged, not thrown, so this constructor can leave the pool
            // uninitialized; callers should check results rather than assume success.
            Init(sDBPath, bMod, sDBPass);
        }
        ~SQLCePool()
        {
            Close();
        }
        private void Reset()
        {
            m_sDBPass = null;
            m_sDBPath = null;
            m_bInit = false;
        }
        public void CloseAllConn()
        {
            AH.m_log.LogMessage(LogType.Transcript, "Begin SQLCePool::CloseAllConn()");
            lock (m_theLock)
            {
                if (!m_bInit) return;
                // Disposes every tracked connection, including ones still in use by a caller, and
                // then forgets them.
                foreach (KeyValuePair<SqlCeConnection, bool> iConn in m_connSet)
                {
                    SqlCeConnection theConn = iConn.Key;
                    if (theConn != null) theConn.Dispose();
                    AH.m_log.LogMessage(LogType.Transcript, "Connection Closed.");
                }
                m_connSet.Clear();
            }
            AH.m_log.LogMessage(LogType.Transcript, "Ready SQLCePool::CloseAllConn()");
        }
        public void Close()
        {
            CloseAllConn();
            Reset();
        }
        /// <summary>
        /// Returns true when the settings were stored and the file exists or was created. Any
        /// exception is logged and yields false, with the pool closed.
        /// </summary>
        public bool Init(string sDBPath, bool bMod, string sDBPass)
        {
            try
            {
                AH.m_log.LogMessage(LogType.Transcript, "Begin SQLCePool::Init()");
                lock (m_theLock)
                {
                    // Calling Close inside the lock is fine because C# locks are reentrant on the
                    // same thread; it drops connections to any previously configured file.
                    Close();
                    if (sDBPath == null || sDBPass == null) throw new ArgumentNullException("Invalid Parameter");
                    // Example: "C:\data\agent.cfg" becomes "C:\data\msgtrack\msgtrack.sdf"; only
                    // the directory part of the given path is kept.
                    if (bMod) m_sDBPath = Path.GetDirectoryName(sDBPath) + @"\msgtrack\msgtrack.sdf";
                    else m_sDBPath = sDBPath;
                    m_sDBPass = sDBPass;
                    AH.m_log.LogMessage(LogType.Transcript, "DB Path:    " + m_sDBPath);
                    // Must be set before NewDB, which refuses to run uninitialized and needs
                    // ClientConnString to include the path and password.
                    m_bInit = true;
                    if (!File.Exists(m_sDBPath)) m_bInit = NewDB();
                }
            }
            catch (Exception e)
            {
                AH.m_log.LogMessage(LogType.Error, "EXCEPTION!!");
                AH.m_log.LogMessage(LogType.Error, "  Message:  " + e.Message);
                AH.m_log.LogMessage(LogType.Error, "  Source:   " + e.Source);
            }
            finally
            {
                // Ensures a failed file creation or an exception leaves no half-configured state
                // behind.
                if (!m_bInit) Close();
                AH.m_log.LogMessage(LogType.Transcript, "Ready SQLCePool::Init() = " + m_bInit);
            }
            return m_bInit;
        }
        /// <summary>
        /// Public and callable on an initialized pool, so it also replaces an existing file and its
        /// data with an empty schema.
        /// </summary>
        public bool NewDB()
        {
            bool bRet = false;
            bool bNeedCleanUp = false;
            try
            {
                AH.m_log.LogMessage(LogType.Transcript, "Begin SQLCePool::NewDB()");
                lock (m_theLock)
                {
                    if (!m_bInit) throw new Exception("Not Initialized.");
                    // From here on a partially created file exists, so the catch block deletes it
                    // to keep Init's File.Exists check meaningful next time.
                    bNeedCleanUp = true;
                    RecreateClientDatabase(m_sDBPath);
                    CreateDBSchema();
                    bNeedCleanUp = false;
                    bRet = true;
                }
            }
            catch (Exception e)
            {
                if (bNeedCleanUp && File.Exists(m_sDBPath)) File.Delete(m_sDBPath);

                AH.m_log.LogMessage(LogType.Error, "EXCEPTION!!");
                AH.m_log.LogMessage(LogType.Error, "  Message:  " + e.Message);
                AH.m_log.LogMessage(LogType.Error, "  Source:   " + e.Source);
            }
            finally
            {
                AH.m_log.LogMessage(LogType.Transcript, "Ready SQLCePool::NewDB() = " + bRet);
            }
            return bRet;
        }
        private void RecreateClientDatabase(string sDBPath)
        {
            AH.m_log.LogMessage(LogType.Transcript, "Begin SQLCePool::RecreateClientDatabase()");
            // SqlCeEngine.CreateDatabase fails if the file already exists, hence the delete first.
            if (File.Exists(sDBPath)) File.Delete(sDBPath);
            using (SqlCeEngine engine = new SqlCeEngine(ClientConnString)) engine.CreateDatabase();
            AH.m_log.LogMessage(LogType.Transcript, "Ready SQLCePool::RecreateClientDatabase()");
        }
        private void CreateDBSchema()
        {
            try
            {
                AH.m_log.LogMessage(LogType.Transcript, "Begin SQLCePool::CreateDBSchema()");
                SqlCeCommand theCmd;
                using (SqlCeConnection theConn = new SqlCeConnection(ClientConnString))
                {
                    theConn.Open();
                    theCmd = theConn.CreateCommand();
                    // RegularEML is keyed by RecallSig; column widths come from the AH size
                    // constants.
                    theCmd.CommandText =
                    "CREATE TABLE RegularEML ( " +
                    "RecallSig nvarchar (" + AH.MRECALL_DB_SHORTSTR + ") NOT NULL, " +
                    "MapiId nvarchar (" + AH.MRECALL_DB_SHORTSTR + ") NOT NULL, " +
                    "MsgId nvarchar (" + AH.MRECALL_DB_SHORTSTR + ") NOT NULL DEFAULT (''), " +
                    "ProcessTime datetime NOT NULL DEFAULT ('1/1/2000'), " +
                    "DeliveryTime datetime NOT NULL DEFAULT ('1/1/2000'), " +
                    "Subject nvarchar (" + AH.MRECALL_DB_SHORTSTR + ") NOT NULL DEFAULT (''), " +
                    "EmlStatus int NOT NULL DEFAULT (" + 1 + "), " +
                    "CONSTRAINT [aaaaaRegularEML_PK] PRIMARY KEY ([RecallSig]) )";
                    theCmd.ExecuteNonQuery();
                    theCmd.Dispose();

                    theCmd = theConn.CreateCommand();
                    // RecallEML is keyed by MapiId, and its RecallSig column is not unique here.
                    theCmd.CommandText =
                    "CREATE TABLE RecallEML ( " +
                    "MapiId nvarchar (" + AH.MRECALL_DB_SHORTSTR + ") NOT NULL, " +
                    "MsgId nvarchar (" + AH.MRECALL_DB_SHORTSTR + ") NOT NULL DEFAULT (''), " +
                    "EmlPath nvarchar (" + AH.MRECALL_DB_LONGSTR + ") NOT NULL DEFAULT (''), " +
                    "ProcessTime datetime NOT NULL DEFAULT ('1/1/2000'), " +
                    "DeliveryTime datetime NOT NULL DEFAULT ('1/1/2000'), " +
                    "Subject nvarchar (" + AH.MRECALL_DB_SHORTSTR + ") NOT NULL DEFAULT (''), " +
                    "RecallId nvarchar (" + AH.MRECALL_DB_SHORTSTR + ") NOT NULL DEFAULT (''), " +
                    "RecallSig nvarchar (" + AH.MRECALL_DB_SHORTSTR + ") NOT NULL DEFAULT (''), " +
                    "RecallNotify bit NOT NULL DEFAULT (0)," +
                    "RCallStatus int NOT NULL DEFAULT (" + 1 + "), " +
                    "CONSTRAINT [aaaaaRecallEML_PK] PRIMARY KEY ([MapiId]) )";
                    theCmd.ExecuteNonQuery();
                    theCmd.Dispose();

                }

            }
            catch (Exception e)
            {
                AH.m_log.LogMessage(LogType.Error, "EXCEPTION!!");
                AH.m_log.LogMessage(LogType.Error, "  Message:  " + e.Message);
                AH.m_log.LogMessage(LogType.Error, "  Source:   " + e.Source);
                // Rethrown so NewDB's catch sees the failure and removes the incomplete file.
                throw e;
            }
            finally
            {
                AH.m_log.LogMessage(LogType.Transcript, "Ready SQLCePool::CreateDBSchema()");
            }
        }
        private string ClientConnString
        {
            get
            {
                if (!m_bInit) return "";
                return "Data Source='" + m_sDBPath + @"'; Password=" + m_sDBPass;
            }
        }
        /// <summary>
        /// Returns null when uninitialized. Otherwise it hands out the first idle tracked
        /// connection, marking it busy, or opens a new one. An Open failure disposes the new
        /// connection and propagates to the caller.
        /// </summary>
        public SqlCeConnection NewConn()
        {
            SqlCeConnection theRetConn = null;
            lock (m_theLock)
            {
                if (!m_bInit) return null;
                foreach (KeyValuePair<SqlCeConnection, bool> iConn in m_connSet)
                {
                    if (iConn.Value)
                    {
                        m_connSet[iConn.Key] = false;
                        theRetConn = iConn.Key;
                        break;
                    }
                }
                if (theRetConn == null)
                {
                    theRetConn = new SqlCeConnection(ClientConnString);
                    try { theRetConn.Open(); }
                    catch { theRetConn.Dispose(); throw; }
                    // Example: with 10 tracked connections all busy, an 11th is opened but not
                    // added, so FreeConn will dispose it instead of pooling it.
                    if (m_connSet.Count < MAX_CONN) m_connSet.Add(theRetConn, false);
                }
            }
            return theRetConn;
        }
        /// <summary>
        /// Returns false only when the pool is uninitialized, leaving conn untouched. Otherwise it
        /// returns true after pooling or disposing the connection.
        /// </summary>
        public bool FreeConn(ref SqlCeConnection conn)
        {
            bool bRet = false;
            bool bTracked = false;
            lock (m_theLock)
            {
                if (!m_bInit) return bRet = false; ;
                foreach (KeyValuePair<SqlCeConnection, bool> theConn in m_connSet)
                {
                    if (theConn.Key == conn)
                    {
                        // Freeing a connection that is already idle means it was returned twice,
                        // which would let two callers share it.
                        if (theConn.Value == true) throw new Exception("Cannot Free connection that SHOULD NOT be currently in use!");
                        m_connSet[theConn.Key] = true;
                        bTracked = true;
                        break;
                    }
                }
                // Untracked connections, such as overflow ones from NewConn, are disposed, and the
                // caller's variable is set to null through ref so it cannot be reused.
                if (!bTracked)
                {
                    conn.Dispose();
                    conn = null;
                }
                bRet = true;
            }
            return bRet;
        }
    }
}
