// Stand-in of the Jet OLE DB provider (System.Data.OleDb) for Mono: it runs the components' Jet SQL
// on SQLite files through Mono.Data.Sqlite. This file: the connection. Its Data Source names the data
// file, which must exist, as in Jet; a Windows path such as DIR\hb_dbms.mdb names the file in DIR.
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        private SqliteConnection _connection;

        static OleDbConnection()
        {
            JetFunctions.Register();
        }

        public OleDbConnection()
            : this(string.Empty)
        {
        }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return _connection != null ? ConnectionState.Open : ConnectionState.Closed; }
        }

        public void Open()
        {
            if (_connection != null)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            string data_source = new OleDbConnectionStringBuilder(ConnectionString).DataSource;
            string path = Path.DirectorySeparatorChar == '/' ? data_source.Replace('\\', '/') : data_source;
            if (path.Length == 0 || !File.Exists(path))
            {
                throw new OleDbException(string.Format("Could not find file '{0}'.", data_source));
            }
            SqliteConnection connection = new SqliteConnection("Data Source=" + path);
            try
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    // Also reads the file, so a file that is not a database fails here.
                    command.CommandText = "PRAGMA foreign_keys = ON; SELECT COUNT(*) FROM sqlite_master";
                    command.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                connection.Dispose();
                throw new OleDbException(string.Format("Cannot open database '{0}': {1}", data_source, ex.Message), ex);
            }
            _connection = connection;
        }

        public void Close()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(string.Empty, this);
        }

        internal SqliteConnection SqliteConnection
        {
            get
            {
                if (_connection == null)
                {
                    throw new InvalidOperationException("The command requires an open and available Connection.");
                }
                return _connection;
            }
        }
    }
}
