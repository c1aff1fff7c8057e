// Stand-in of the Jet OLE DB provider (System.Data.OleDb) for Mono: it runs the components' Jet SQL
// on SQLite files through Mono.Data.Sqlite. This file: the connection string builder. The data file
// is Data Source; File Name (a .udl file) is kept but not read.
using System;
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OleDbConnectionStringBuilder()
        {
        }

        public OleDbConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get { return _Get("Data Source"); }
            set { this["Data Source"] = value; }
        }

        public string FileName
        {
            get { return _Get("File Name"); }
            set { this["File Name"] = value; }
        }

        private string _Get(string key)
        {
            object value;
            return TryGetValue(key, out value) && value != null ? value.ToString() : string.Empty;
        }
    }
}
