// Stand-in of the Jet OLE DB provider (System.Data.OleDb) for Mono: it runs the components' Jet SQL
// on SQLite files through Mono.Data.Sqlite. This file: the command. The Jet SQL is translated by
// JetSql, the ? parameters are bound in order, and results are read into memory at once, so a reader
// outlives its command and several readers may be open on one connection.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbCommand : IDisposable
    {
        private OleDbParameterCollection _parameters = new OleDbParameterCollection();

        public OleDbCommand()
            : this(string.Empty, null)
        {
        }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public OleDbConnection Connection { get; set; }

        public OleDbParameterCollection Parameters
        {
            get { return _parameters; }
        }

        public OleDbDataReader ExecuteReader()
        {
            SqliteConnection connection = _Connection();
            try
            {
                using (SqliteCommand command = _CreateCommand(connection))
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        return new OleDbDataReader(reader);
                    }
                }
            }
            catch (OleDbException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
        }

        public int ExecuteNonQuery()
        {
            SqliteConnection connection = _Connection();
            try
            {
                using (SqliteCommand command = _CreateCommand(connection))
                {
                    return command.ExecuteNonQuery();
                }
            }
            catch (OleDbException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
        }

        public object ExecuteScalar()
        {
            using (OleDbDataReader reader = ExecuteReader())
            {
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
            }
        }

        /// <summary>
        /// Holds nothing to release, since each Execute call creates and disposes its own
        /// SqliteCommand.
        /// </summary>
        public void Dispose()
        {
        }

        private SqliteConnection _Connection()
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("The command has no Connection.");
            }
            return Connection.SqliteConnection;
        }

        private SqliteCommand _CreateCommand(SqliteConnection connection)
        {
            int count;
            string sql = JetSql.Translate(CommandText, out count);
            if (count > _parameters.Count)
            {
                throw new OleDbException("No value given for one or more required parameters.");
            }
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < count; i++)
            {
                command.Parameters.Add(new SqliteParameter("@p" + i, _ToSqlite(_parameters[i].Value)));
            }
            return command;
        }

        /// <summary>
        /// Values as the engine keeps them: dates in the one text form of JetSql.DateFormat, True
        /// as -1, whole numbers as Int64.
        /// </summary>
        private static object _ToSqlite(object value)
        {
            if (value == null || value is DBNull)
            {
                return DBNull.Value;
            }
            if (value is DateTime)
            {
                return JetSql.FormatDate((DateTime)value);
            }
            if (value is bool)
            {
                return (bool)value ? -1L : 0L;
            }
            if (value is decimal)
            {
                decimal d = (decimal)value;
                if (d == decimal.Truncate(d) && d >= long.MinValue && d <= long.MaxValue)
                {
                    return (long)d;
                }
                // A decimal with a fraction is stored as a double, so it can lose digits that
                // Jet's Currency and Decimal columns keep exactly.
                return (double)d;
            }
            if (value is float)
            {
                return (double)(float)value;
            }
            if (value is Enum || value is int || value is long || value is short || value is byte
                || value is sbyte || value is ushort || value is uint)
            {
                return Convert.ToInt64(value);
            }
            if (value is Guid || value is char)
            {
                return value.ToString();
            }
            return value;
        }
    }
}
