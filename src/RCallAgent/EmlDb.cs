/*
 * Records two kinds of mail in a SQL Server Compact database: regular messages keyed by RecallSig
 * in RegularEML, and recall messages keyed by MapiId in RecallEML. Each public method borrows a
 * connection from AH.m_dbPool, builds one parameterised command, and returns the connection in a
 * finally block. Failures are logged and turn into a false result instead of an exception. Key
 * strings are upper-cased and length-capped by AddStringParameter on both insert and lookup, so
 * the stored keys and the query parameters stay in the same form and still match. Purge clears
 * rows from both tables older than a given process time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace ZaldeRia.MsgRecall.Agents
{
    /// <summary>
    /// Every method here that opens a connection catches its own exceptions, so callers only ever
    /// see a bool result. The detail of a failure is only in the log.
    /// </summary>
    static class EmlDb
    {

        /// <summary>
        /// Adds a string parameter after capping its length and optionally upper-casing it. A value
        /// longer than iLen keeps only its first iLen - 1 characters. For example, with iLen = 10,
        /// a 12-character value is stored as 9 characters. A value of exactly 10 characters is kept
        /// whole. A null sValue throws here, and the calling method's catch block turns that into a
        /// false result.
        /// </summary>
        private static SqlCeParameter AddStringParameter(SqlCeCommand cmd, string sName, string sValue, int iLen, bool bUpper)
        {
            // Truncation happens before upper-casing, so the cap is measured on the original
            // string.
            if (sValue.Length > iLen)
                return cmd.Parameters.AddWithValue(sName, bUpper ? sValue.Remove(iLen - 1).ToUpper() : sValue.Remove(iLen - 1));
            else
                return cmd.Parameters.AddWithValue(sName, bUpper ? sValue.ToUpper() : sValue);
        }

        /// <summary>
        /// Default for key columns: short length cap and upper-case. Lookups must use this same
        /// overload so that their parameters match what the inserts stored.
        /// </summary>
        private static SqlCeParameter AddStringParameter(SqlCeCommand cmd, string sName, string sValue)
        {
            return AddStringParameter(cmd, sName, sValue, AH.MRECALL_DB_SHORTSTR, true);
        }


        /// <summary>
        /// Inserts one RegularEML row. Returns true only if ExecuteNonQuery completed. Any
        /// exception, including a failure to get a connection, is logged and gives false.
        /// </summary>
        public static bool AddRegular(string sRecallSig,            // Unique ID
                                      string sMapiId,
                                      string sMsgId,                // MsgID (not unique enough)
                                      DateTime tmProcess,           // Start Process time (not delivery- purge time)
                                      DateTime tmDelivery,          // Delivery Time
                                      string sSubject,              // Subject - trimmed
                                      int iStatus)                  // See EmlStatus
        {
            // Set to true only as the last step of the try block, so any earlier throw leaves
            // false as the result.
            bool bRet = false;
            SqlCeConnection conn = null;

            try
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Begin MsgDb::AddRegular(");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    '" + sRecallSig + "',");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    '" + sMapiId + "',");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    '" + sMsgId + "',");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    " + tmProcess + ",");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    " + tmDelivery + ",");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    '" + sSubject + "',");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    " + iStatus + ")");

                // The pooled connection must go back through FreeConn in the finally block on
                // every path, including after an exception.
                conn = AH.m_dbPool.NewConn();
                // Throwing here sends control to the general catch, so a missing connection is
                // logged like any other error and the method returns false.
                if (conn == null)
                    throw new Exception("Unable to Connect to DB");

                SqlCeCommand cmd = conn.CreateCommand();
                cmd.CommandText = "INSERT INTO RegularEML (RecallSig, MapiId, MsgId, ProcessTime, DeliveryTime, Subject, EmlStatus) VALUES(@RecallSig, @MapiId, @MsgId, @ProcessTime, @DeliveryTime, @Subject, @EmlStatus); ";

                // RecallSig, MapiId and MsgId go through the upper-casing overload. GetRegular and
                // ChangeStatus look up RecallSig in the same upper-cased form.
                AddStringParameter(cmd, "@RecallSig", sRecallSig);
                AddStringParameter(cmd, "@MapiId", sMapiId);
                AddStringParameter(cmd, "@MsgId", sMsgId);
                cmd.Parameters.AddWithValue("@ProcessTime", tmProcess);
                cmd.Parameters.AddWithValue("@DeliveryTime", tmDelivery);
                // Subject uses the same length cap but keeps its original case, because it is
                // never used as a lookup key here.
                AddStringParameter(cmd, "@Subject", sSubject, AH.MRECALL_DB_SHORTSTR, false);
                cmd.Parameters.AddWithValue("@EmlStatus", iStatus);

                // The affected-row count is only logged, not checked against 1.
                int iRet = cmd.ExecuteNonQuery();
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, iRet + " rows changed");

                bRet = true;
            }
            catch (SqlCeException e)
            {
                ZaldeRia.Diagnostics.LogType logType = ZaldeRia.Diagnostics.LogType.DT_ERROR;
                // This one native error code is logged as a warning instead of an error. The
                // insert still counts as failed and the method returns false.
                if (e.NativeError == 25046)
                    logType = ZaldeRia.Diagnostics.LogType.DT_WARN;

                AH.m_log.LogMessage(logType, "SQLCE EXCEPTION!!");
                AH.m_log.LogMessage(logType, "  Message:  " + e.Message);
                AH.m_log.LogMessage(logType, "  Source:   " + e.Source);
                AH.m_log.LogMessage(logType, "  HRESULT:  " + e.HResult);
                AH.m_log.LogMessage(logType, "  Error:    " + e.NativeError);
            }
            catch (Exception g)
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "EXCEPTION!!");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Message:  " + g.Message);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Source:   " + g.Source);
            }
            finally
            {
                // Runs after both the success path and the catch blocks, so the connection goes
                // back to the pool exactly once when one was obtained.
                if (conn != null)
                    AH.m_dbPool.FreeConn(ref conn);

                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Ready MsgDb::AddRegular() = " + bRet);
            }

            // False here means the row was not written. The detail is only in the log.
            return bRet;
        }

        /// <summary>
        /// Inserts one RecallEML row. It follows the same connection, logging and bool-result
        /// pattern as AddRegular.
        /// </summary>
        public static bool AddRecall(string sMapiId,            // Unique ID
                                     string sMsgId,             // MsgID (not unique enough)
                                     string sEmlPath,           // Path to EML file
                                     DateTime tmProcess,        // Start Process time (not delivery- purge time)
                                     DateTime tmDelivery,       // Delivery Time
                                     string sSubject,           // Subject - trimmed
                                     string sRecallId,
                                     string sRecallSig,         // Recall Sig - trimmed - blank = no link
                                     bool bNotify,              // Notify
                                     int iStatus)               // See RCallStatus
        {
            bool bRet = false;
            SqlCeConnection conn = null;


            try
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Begin MsgDb::AddRecall(");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    '" + sMapiId + "',");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    '" + sMsgId + "',");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    '" + sEmlPath + "',");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    " + tmProcess + ",");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    " + tmDelivery + ",");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    '" + sSubject + "',");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    '" + sRecallId + "',");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    '" + sRecallSig + "',");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    " + bNotify + ",");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "    " + iStatus + ")");

                conn = AH.m_dbPool.NewConn();
                if (conn == null)
                    throw new Exception("Unable to Connect to DB");

                SqlCeCommand cmd = conn.CreateCommand();
                cmd.CommandText = "INSERT INTO RecallEML (MapiId, MsgId, EmlPath, ProcessTime, DeliveryTime, Subject, RecallId, RecallSig, RecallNotify, RCallStatus) VALUES(@MapiId, @MsgId, @EmlPath, @ProcessTime, @DeliveryTime, @Subject, @RecallId, @RecallSig, @RecallNotify, @RCallStatus); ";

                AddStringParameter(cmd, "@MapiId", sMapiId);
                AddStringParameter(cmd, "@MsgId", sMsgId);
                // The EML path uses the long length cap and is upper-cased. DeleteRecall later
                // reads back this stored, possibly shortened, upper-case form to find the file.
                AddStringParameter(cmd, "@EmlPath", sEmlPath, AH.MRECALL_DB_LONGSTR, true);
                cmd.Parameters.AddWithValue("@ProcessTime", tmProcess);
                cmd.Parameters.AddWithValue("@DeliveryTime", tmDelivery);
                AddStringParameter(cmd, "@Subject", sSubject, AH.MRECALL_DB_SHORTSTR, false);
                AddStringParameter(cmd, "@RecallId", sRecallId);
                // An empty sRecallSig is stored as an empty string. GetLinkedRecalls finds rows by
                // exact match on this column.
                AddStringParameter(cmd, "@RecallSig", sRecallSig);
                // The bool is passed directly as the parameter value for the RecallNotify column.
                cmd.Parameters.AddWithValue("@RecallNotify", bNotify);
                cmd.Parameters.AddWithValue("@RCallStatus", iStatus);

                int iRet = cmd.ExecuteNonQuery();
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, iRet + " rows changed");

                bRet = true;
            }
            catch (SqlCeException e)
            {
                ZaldeRia.Diagnostics.LogType logType = ZaldeRia.Diagnostics.LogType.DT_ERROR;
                // Same native-error downgrade as in AddRegular: logged as a warning, but the
                // result is still false.
                if (e.NativeError == 25046)
                    logType = ZaldeRia.Diagnostics.LogType.DT_WARN;

                AH.m_log.LogMessage(logType, "SQLCE EXCEPTION!!");
                AH.m_log.LogMessage(logType, "  Message:  " + e.Message);
                AH.m_log.LogMessage(logType, "  Source:   " + e.Source);
                AH.m_log.LogMessage(logType, "  HRESULT:  " + e.HResult);
                AH.m_log.LogMessage(logType, "  Error:    " + e.NativeError);
            }
            catch (Exception g)
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "EXCEPTION!!");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Message:  " + g.Message);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Source:   " + g.Source);
            }
            finally
            {
                if (conn != null)
                    AH.m_dbPool.FreeConn(ref conn);

                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Ready MsgDb::AddRecall() = " + bRet);
            }

            return bRet;
        }

        /// <summary>
        /// Looks up a RegularEML row by RecallSig. True with rowOut null means the query ran but
        /// found nothing. False means the query failed.
        /// </summary>
        public static bool GetRegular(string sRecallSig,    // Recall Sig
                                      out DataRow rowOut)   // Return row ref
        {
            bool bRet = false;
            SqlCeConnection conn = null;
            // The out parameter must be assigned before any throw can happen, so callers get null
            // on every failure path.
            rowOut = null;

            try
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Begin MsgDb::GetRegular('" + sRecallSig + "')");

                conn = AH.m_dbPool.NewConn();
                if (conn == null)
                    throw new Exception("Unable to Connect to DB");

                // The adapter fills a disconnected DataSet, so the returned row stays readable
                // after the connection is freed.
                SqlCeDataAdapter a = new SqlCeDataAdapter();
                SqlCeCommand cmd = conn.CreateCommand();
                cmd.CommandText = " SELECT RecallSig, MapiId, MsgId, ProcessTime, DeliveryTime, Subject, EmlStatus " +
                                  " FROM [RegularEML] WHERE (RecallSig = @theId); ";
                AddStringParameter(cmd, "@theId", sRecallSig);
                a.SelectCommand = cmd;

                // The columns are declared with explicit types before Fill. Fill then maps the
                // selected columns onto them by name, and the row exposes DateTime and Int32
                // values.
                DataSet ds = new DataSet();
                DataTable dt = ds.Tables.Add("EmlTable");
                dt.Columns.Add("RecallSig", typeof(System.String));
                dt.Columns.Add("MapiId", typeof(System.String));
                dt.Columns.Add("MsgId", typeof(System.String));
                dt.Columns.Add("ProcessTime", typeof(System.DateTime));
                dt.Columns.Add("DeliveryTime", typeof(System.DateTime));
                dt.Columns.Add("Subject", typeof(System.String));
                dt.Columns.Add("EmlStatus", typeof(System.Int32));

                a.Fill(ds, "EmlTable");

                // Only the first match is returned. Any further rows with the same RecallSig are
                // ignored.
                if (dt.Rows.Count > 0)
                    rowOut = dt.Rows[0];

                // A query that matches no rows still counts as success here.
                bRet = true;
            }
            catch (Exception e)
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "EXCEPTION!!");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Message:  " + e.Message);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Source:   " + e.Source);
            }
            finally
            {
                if (conn != null)
                    AH.m_dbPool.FreeConn(ref conn);

                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Ready MsgDb::GetRegular() = " + bRet);
            }


            return bRet;
        }

        /// <summary>
        /// Returns the first RecallEML row for a MapiId. False only when the underlying query
        /// fails. True with rowOut null when no row matches.
        /// </summary>
        public static bool GetRecall(string sMapiId,        // MAPI Id String - should only ever be one...
                                     out DataRow rowOut)    // Return row ref
        {
            rowOut = null;

            DataRowCollection dataSet;
            // Goes through GetRecallSet with bMapiId = true, so the lookup filters on the MapiId
            // column.
            if (!GetRecallSet(sMapiId, true, out dataSet))
                return false;

            // On success GetRecallSet returns a collection that may be empty, so both the null
            // check and the count check are needed before indexing.
            if (dataSet != null && dataSet.Count > 0)
                rowOut = dataSet[0];

            return true;
        }

        /// <summary>
        /// Returns every RecallEML row whose RecallSig matches, which can be zero, one or many
        /// rows. This links a recall record to its regular message.
        /// </summary>
        public static bool GetLinkedRecalls(string sRecallSig,          // RecallEML.RecallSig
                                            out DataRowCollection rowSet)
        {
            return GetRecallSet(sRecallSig, false, out rowSet);
        }

        /// <summary>
        /// Shared query for RecallEML. bMapiId chooses between the MapiId and RecallSig columns,
        /// and the row schema is the same either way. On success rowSet is the table's Rows
        /// collection, which may be empty. On failure it stays null.
        /// </summary>
        private static bool GetRecallSet(string sId,                // Mapi ID or RecallSig
                                         bool bMapiId,              // Use MAPI ID not RecallSig
                                         out DataRowCollection rowSet)
        {
            bool bRet = false;
            SqlCeConnection conn = null;
            rowSet = null;


            try
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Begin MsgDb::GetRecallSet('" + sId + "', " + bMapiId + ")");

                conn = AH.m_dbPool.NewConn();
                if (conn == null)
                    throw new Exception("Unable to Connect to DB");

                SqlCeDataAdapter a = new SqlCeDataAdapter();
                SqlCeCommand cmd = conn.CreateCommand();
                // Only the WHERE column changes between the two branches, so one parameter name
                // serves both.
                cmd.CommandText = " SELECT MapiId, MsgId, EmlPath, ProcessTime, DeliveryTime, Subject, " +
                                                " RecallId, RecallSig, RecallNotify, RCallStatus " +
                                                " FROM [RecallEML] " + 
                                                (bMapiId ? 
                                                 " WHERE (MapiId = @theId); " : 
                                                 " WHERE (RecallSig = @theId); ");
                // The id is upper-cased and capped like the stored keys. Without that, a
                // lower-case argument would miss rows written by AddRecall.
                AddStringParameter(cmd, "@theId", sId);
                a.SelectCommand = cmd;

                DataSet ds = new DataSet();
                DataTable dt = ds.Tables.Add("EmlTable");
                dt.Columns.Add("MapiId", typeof(System.String));
                dt.Columns.Add("MsgId", typeof(System.String));
                dt.Columns.Add("EmlPath", typeof(System.String));
                dt.Columns.Add("ProcessTime", typeof(System.DateTime));
                dt.Columns.Add("DeliveryTime", typeof(System.DateTime));
                dt.Columns.Add("Subject", typeof(System.String));
                dt.Columns.Add("RecallId", typeof(System.String));
                dt.Columns.Add("RecallSig", typeof(System.String));
                dt.Columns.Add("RecallNotify", typeof(System.Boolean));
                dt.Columns.Add("RCallStatus", typeof(System.Int32));
                a.Fill(ds, "EmlTable");

                // The whole Rows collection is handed out, so callers can walk every match.
                rowSet = dt.Rows;

                bRet = true;
            }
            catch (Exception e)
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "EXCEPTION!!");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Message:  " + e.Message);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Source:   " + e.Source);
            }
            finally
            {
                if (conn != null)
                    AH.m_dbPool.FreeConn(ref conn);

                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Ready MsgDb::GetRecallSet() = " + bRet);
            }


            return bRet;
        }

        /// <summary>
        /// Deletes by key from one table. RegularEML rows are matched on RecallSig and RecallEML
        /// rows on MapiId, so the meaning of sId depends on bRegularEML.
        /// </summary>
        private static bool DeleteEmlRow(string sId,        // RecallSig or MapiId string
                                         bool bRegularEML)  // Regular or Recall
        {
            bool bRet = false;
            SqlCeConnection conn = null;

            try
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Begin MsgDb::DeleteEmlRow('" + sId + "', " + bRegularEML + ")");

                conn = AH.m_dbPool.NewConn();
                if (conn == null)
                    throw new Exception("Unable to Connect to DB");

                SqlCeCommand cmd = conn.CreateCommand();
                cmd.CommandText = (bRegularEML ? 
                                   "DELETE FROM RegularEML WHERE (RecallSig = @theId);" : 
                                   "DELETE FROM RecallEML WHERE (MapiId = @theId);");
                AddStringParameter(cmd, "@theId", sId);

                // Deleting zero rows still returns true. Only the logged count shows whether
                // anything was removed.
                int iRet = cmd.ExecuteNonQuery();
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, iRet + " rows changed");

                bRet = true;
            }
            catch (Exception e)
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "EXCEPTION!!");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Message:  " + e.Message);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Source:   " + e.Source);
            }
            finally
            {
                if (conn != null)
                    AH.m_dbPool.FreeConn(ref conn);

                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Ready MsgDb::DeleteEmlRow() = " + bRet);
            }

            return bRet;
        }

        /// <summary>
        /// Removes the RegularEML row or rows whose RecallSig matches.
        /// </summary>
        public static bool DeleteRegular(string sRecallSig)     // Unique ID - Recall Sig
        {
            return DeleteEmlRow(sRecallSig, true);
        }

        /// <summary>
        /// Removes the RecallEML row or rows for a MapiId. It can first delete the EML file on
        /// disk. When bDelFile is true the path must be read before the row is deleted, because the
        /// row is the only place the path is kept.
        /// </summary>
        public static bool DeleteRecall(string sMapiId,         // MAPI ID String
                                        bool bDelFile)          // Delete Eml File
        {
            if (bDelFile)
            {
                DataRow rowDel;
                string sPath = "";

                // If the lookup fails, the method returns false before touching either the file or
                // the row.
                if (!GetRecall(sMapiId, out rowDel))
                    return false;

                // With no matching row the path stays empty, the file step is skipped, and the row
                // delete below still runs.
                if (rowDel != null)
                    sPath = (string)rowDel["EmlPath"];

                // The file is deleted only when a path was stored and a file exists at it. The
                // path is the upper-cased, length-capped value written by AddRecall.
                if (sPath != "" && System.IO.File.Exists(sPath))
                    AH.DeleteFile(sPath);
            }

            // The row delete runs whether or not a file was removed. Its result becomes the
            // method's result.
            return DeleteEmlRow(sMapiId, false);
        }

        /// <summary>
        /// Sets EmlStatus on RegularEML rows with a matching RecallSig. It returns true even when
        /// no row matched.
        /// </summary>
        public static bool ChangeStatus(string sRecallSig,      // Unique ID - Recall Sig
                                        int iStatus)            // Set to = See EmlStatus:
        {
            bool bRet = false;
            SqlCeConnection conn = null;


            try
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Begin MsgDb::ChangeStatus('" + sRecallSig + "', " + iStatus + ")");

                conn = AH.m_dbPool.NewConn();
                if (conn == null)
                    throw new Exception("Unable to Connect to DB");

                SqlCeCommand cmd = conn.CreateCommand();
                // Only RegularEML is updated. RecallEML status has no setter in this class.
                cmd.CommandText = "UPDATE RegularEML SET EmlStatus = @EmlStatus WHERE (RecallSig = @RecallSig);";
                cmd.Parameters.AddWithValue("@EmlStatus", iStatus);
                AddStringParameter(cmd, "@RecallSig", sRecallSig);

                int iRet = cmd.ExecuteNonQuery();
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, iRet + " rows changed");

                bRet = true;
            }
            catch (Exception e)
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "EXCEPTION!!");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Message:  " + e.Message);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Source:   " + e.Source);
            }
            finally
            {
                if (conn != null)
                    AH.m_dbPool.FreeConn(ref conn);

                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Ready MsgDb::ChangeStatus() = " + bRet);
            }

            return bRet;
        }

        /// <summary>
        /// Deletes rows from one table whose ProcessTime is strictly earlier than tmLimit. A row
        /// with ProcessTime equal to tmLimit is kept. Only table rows are removed here, not EML
        /// files on disk.
        /// </summary>
        private static bool PurgeEmls(DateTime tmLimit,         // Remove after this time
                                      bool bRegularEML)         // Regular or recall table
        {
            bool bRet = false;
            SqlCeConnection conn = null;

            try
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Begin MsgDb::PurgeEmls('" + tmLimit.ToString() + "', " + bRegularEML + ")");

                conn = AH.m_dbPool.NewConn();
                if (conn == null)
                    throw new Exception("Unable to Connect to DB");

                SqlCeCommand cmd = conn.CreateCommand();
                cmd.CommandText = (bRegularEML ?
                                   "DELETE FROM RegularEML WHERE (ProcessTime < @TimeLimit);" :
                                   "DELETE FROM RecallEML  WHERE (ProcessTime < @TimeLimit);");
                // The limit is passed as a DateTime parameter, so the comparison is done by the
                // database rather than on formatted text.
                cmd.Parameters.AddWithValue("@TimeLimit", tmLimit);

                int iRet = cmd.ExecuteNonQuery();
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, iRet + " rows changed");

                bRet = true;
            }
            catch (Exception e)
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "EXCEPTION!!");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Message:  " + e.Message);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Source:   " + e.Source);
            }
            finally
            {
                if (conn != null)
                    AH.m_dbPool.FreeConn(ref conn);

                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Ready MsgDb::PurgeEmls() = " + bRet);
            }

            return bRet;
        }

        /// <summary>
        /// Purges RegularEML and then RecallEML with the same cutoff. The two calls run
        /// independently, so the second still runs if the first fails. The results of both are
        /// discarded and the method returns true in every case.
        /// </summary>
        public static bool Purge(DateTime tmLimit)              // Remove all data before this time
        {
            PurgeEmls(tmLimit, true);
            PurgeEmls(tmLimit, false);

            return true;
        }
    }
}
