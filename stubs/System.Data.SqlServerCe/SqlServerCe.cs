// Stand-in for SQL Server Compact's ADO.NET classes (System.Data.SqlServerCe), only what
// SQLCePool and EmlDb call. It hands on to SQLite through Mono.Data.Sqlite; the database file
// is the "Data Source" of the connection string, with backslashes taken as folder separators.
// A constraint violation is reported with SQL Server Compact's native error 25016 (duplicate
// value in a unique index); other errors carry SQLite's error code.
namespace System.Data.SqlServerCe
{
    using System;
    using System.Data;
    using System.Data.Common;
    using Mono.Data.Sqlite;

    public class SqlCeException : Exception
    {
        public int NativeError { get; private set; }

        internal SqlCeException(SqliteException e)
            : base(e.Message, e)
        {
            NativeError = (e.ErrorCode == SQLiteErrorCode.Constraint) ? 25016 : (int)e.ErrorCode;
            HResult = unchecked((int)0x80004005);
        }
    }

    public class SqlCeEngine : IDisposable
    {
        private string m_sConn;

        public SqlCeEngine(string sConn) { m_sConn = sConn; }

        public void CreateDatabase()
        {
            // SqliteConnection.CreateFile makes an empty file and overwrites one that already
            // exists, whereas SQL Server Compact's CreateDatabase throws when the database file is
            // already there.
            SqliteConnection.CreateFile(SqlCeConnection.DataSource(m_sConn));
        }

        public void Dispose() { }
    }

    public class SqlCeConnection : IDisposable
    {
        internal SqliteConnection m_conn;

        public SqlCeConnection(string sConn)
        {
            m_conn = new SqliteConnection("Data Source=" + DataSource(sConn));
        }

        internal static string DataSource(string sConn)
        {
            DbConnectionStringBuilder sb = new DbConnectionStringBuilder();
            sb.ConnectionString = sConn;
            return ((string)sb["Data Source"]).Replace('\\', '/');
        }

        public void Open()
        {
            try { m_conn.Open(); }
            catch (SqliteException e) { throw new SqlCeException(e); }
        }

        public SqlCeCommand CreateCommand() { return new SqlCeCommand(m_conn.CreateCommand()); }

        public void Dispose() { m_conn.Dispose(); }
    }

    public class SqlCeParameter
    {
    }

    public class SqlCeParameterCollection
    {
        private SqliteParameterCollection m_params;

        internal SqlCeParameterCollection(SqliteParameterCollection p) { m_params = p; }

        /// <summary>
        /// The returned SqlCeParameter is empty and not linked to the value added, unlike SQL
        /// Server Compact, which returns the parameter it added.
        /// </summary>
        public SqlCeParameter AddWithValue(string sName, object value)
        {
            m_params.AddWithValue(sName, value);
            return new SqlCeParameter();
        }
    }

    public class SqlCeCommand : IDisposable
    {
        internal SqliteCommand m_cmd;

        internal SqlCeCommand(SqliteCommand cmd)
        {
            m_cmd = cmd;
            Parameters = new SqlCeParameterCollection(cmd.Parameters);
        }

        public string CommandText
        {
            get { return m_cmd.CommandText; }
            set { m_cmd.CommandText = value; }
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            try { return m_cmd.ExecuteNonQuery(); }
            catch (SqliteException e) { throw new SqlCeException(e); }
        }

        public void Dispose() { m_cmd.Dispose(); }
    }

    public class SqlCeDataAdapter
    {
        public SqlCeCommand SelectCommand { get; set; }

        public int Fill(DataSet ds, string sTable)
        {
            try { return new SqliteDataAdapter(SelectCommand.m_cmd).Fill(ds, sTable); }
            catch (SqliteException e) { throw new SqlCeException(e); }
        }
    }
}
