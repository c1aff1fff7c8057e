/*
 * Manages the user databases (tablespaces) listed in the system database and their access grants,
 * all through one OleDb connection that the caller owns. Adding and removing change TABLESPACES,
 * and AddTablespace also makes the data file through CreateDataFile; granting and revoking write
 * or delete SYSACL rows that link a user or group to a tablespace, and the IsAllowed methods read
 * them. The object is also its own enumerator: a user or group filter, set by the TablespaceOf
 * methods, picks the query that Reset runs, and the reader it keeps open yields one HBTablespace
 * per row. Database errors are rethrown as HBException with the names in the message.
 */
using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using Mono.Data.Sqlite;

namespace PELRILOR.ServerSideComponents.Security
{
    /// <summary>
    /// Коллекция табличных пространств
    /// </summary>
    [Guid("1D83A544-C329-421A-ADC2-CB9B2D6B0E28"), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IHBTablespaceCollection)), ComVisible(true)]
    [Transaction(TransactionOption.NotSupported), Description("PELRILOR 2.0 Tablespaces Management"), PrivateComponent()]
    public sealed class HBTablespaceCollection : ServicedComponent, IHBTablespaceCollection, IEnumerable, IEnumerator
    {
        /// <summary>
        /// The connection is shared, never opened, closed or disposed here.
        /// </summary>
        public static HBTablespaceCollection CreateHBTablespaceCollection(OleDbConnection connection)
        {
            // Every copy made here, filtered or enumerating, is built through this factory, so all
            // of them share the same connection.
            HBTablespaceCollection collection = new HBTablespaceCollection();
            collection.InitializeComponent(connection);
            return collection;
        }

        private void InitializeComponent(OleDbConnection connection)
        {
            _sys_connect = connection;
        }

        /// <summary>
        /// The INSERT runs before the file is made, so a failure while making the file leaves the
        /// new TABLESPACES row in place; an existing file is kept by CreateDataFile and only gets
        /// registered.
        /// </summary>
        public HBTablespace AddTablespace(string name, string fileName)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    command.CommandText = "INSERT INTO TABLESPACES (NAME, DATAFILE) VALUES (?, ?)";
                    command.Parameters.AddWithValue("?", name);
                    command.Parameters.AddWithValue("?", fileName);
                    command.ExecuteNonQuery();
                    // A data file that does not exist yet is made as a new empty user database.
                    CreateDataFile(fileName, "tablespace.sql");
                    return new HBTablespace(_sys_connect, name);
                }
            }
            catch (Exception exception) when (exception is ExternalException || exception is IOException || exception is UnauthorizedAccessException)
            {
                // OleDbException derives from ExternalException, so database errors are wrapped
                // here together with file and permission errors; exceptions of other types pass
                // through unchanged.
                throw new HBException(string.Format("Не удалось создать табличное пространство {0}", name), exception);
            }
        }

        /// <summary>
        /// Makes the database file from a schema file of the schema folder beside the program
        /// (hb_dbms.sql, tablespace.sql) and returns true; a file that exists is left as it is and
        /// gives false. A Windows path such as DIR\home.mdb names the file in DIR on this system.
        /// The Jet engine here is the SQLite stand-in (stubs/OleDb), so the file is made through it.
        /// </summary>
        public static bool CreateDataFile(string fileName, string schema)
        {
            // Example: "C:\data\home.mdb" on a system whose separator is '/' is looked up as
            // "C:/data/home.mdb"; Windows paths pass unchanged.
            string path = Path.DirectorySeparatorChar == '/' ? fileName.Replace('\\', '/') : fileName;
            // This check comes before the schema is read, so an existing file needs no schema
            // folder.
            if (File.Exists(path))
            {
                return false;
            }
            // A missing schema file throws here, before any database file is created.
            string sql = File.ReadAllText(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema"), schema));
            try
            {
                // Opening the connection creates the file, and the whole schema script runs as a
                // single command text.
                using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
                {
                    connection.Open();
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
                // A half-made file would be taken for an existing database next time.
                File.Delete(path);
                // The bare throw rethrows the original exception with its stack after the file is
                // removed.
                throw;
            }
            return true;
        }

        public void RemoveTablespace(string name)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    // Строки SYSACL этого пространства не удаляются.
                    command.CommandText = "DELETE FROM TABLESPACES WHERE (NAME = ?)";
                    command.Parameters.AddWithValue("?", name);
                    // No deleted row means the name was unknown; this HBException is not an
                    // OleDbException, so the catch below lets it pass unwrapped.
                    if (command.ExecuteNonQuery() == 0)
                    {
                        throw new HBException(string.Format("Не удалось удалить табличное пространство {0}", name));
                    }
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Не удалось удалить табличное пространство {0}", name), exception);
            }
        }

        public void GrantTablespaceToUser(string tablespace, string user)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    // Parameters: user, then tablespace, as the ? marks appear.
                    command.CommandText = "INSERT INTO SYSACL (USER_ID, TABLESPACE_ID, PERMISSION) SELECT derivedtbl_1.USER_ID, derivedtbl_2.TABLESPACE_ID, -1 AS PERMISSION FROM (SELECT USER_ID FROM ALL_USERS WHERE (NAME = ?)) derivedtbl_1, (SELECT TABLESPACE_ID FROM TABLESPACES WHERE (NAME = ?)) derivedtbl_2";
                    // The values bound are the Name properties of the HBUser and HBTablespace
                    // objects, not the raw arguments; PERMISSION is written as -1, the value that
                    // IsAllowedForUser and Reset look for, and no existing grant is checked first.
                    command.Parameters.AddWithValue("?", new HBUser(_sys_connect, user).Name);
                    command.Parameters.AddWithValue("?", new HBTablespace(_sys_connect, tablespace).Name);
                    command.ExecuteNonQuery();
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Не удалось предоставить пользователю {0} доступ к табличному пространству {1} !", user, tablespace), exception);
            }
        }

        public void GrantTablespaceToGroup(string tablespace, string group)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    // If either subquery finds nothing, the cross join is empty and no row is
                    // inserted.
                    command.CommandText = "INSERT INTO SYSACL (USER_ID, TABLESPACE_ID, PERMISSION) SELECT derivedtbl_1.USER_ID, derivedtbl_2.TABLESPACE_ID, -1 AS PERMISSION FROM (SELECT USER_ID FROM ALL_GROUPS WHERE (NAME = ?)) derivedtbl_1, (SELECT TABLESPACE_ID FROM TABLESPACES WHERE (NAME = ?)) derivedtbl_2";
                    command.Parameters.AddWithValue("?", new HBGroup(_sys_connect, group).Name);
                    command.Parameters.AddWithValue("?", new HBTablespace(_sys_connect, tablespace).Name);
                    command.ExecuteNonQuery();
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Не удалось предоставить группе {0} доступ к табличному пространству {1} !", group, tablespace), exception);
            }
        }

        public void RevokeTablespaceFromUser(string tablespace, string user)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    // Unknown names throw from HBUser / HBTablespace; a missing grant deletes nothing, silently.
                    command.CommandText = "DELETE FROM SYSACL WHERE (USER_ID IN (SELECT USER_ID FROM ALL_USERS WHERE (NAME = ?))) AND (TABLESPACE_ID IN (SELECT TABLESPACE_ID FROM TABLESPACES WHERE (NAME = ?)))";
                    // Every matching row is removed, so repeated grants of the same pair all go at
                    // once.
                    command.Parameters.AddWithValue("?", new HBUser(_sys_connect, user).Name);
                    command.Parameters.AddWithValue("?", new HBTablespace(_sys_connect, tablespace).Name);
                    command.ExecuteNonQuery();
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Не удалось отозвать у пользователя {0} доступ к табличному пространству {1} !", user, tablespace), exception);
            }
        }

        public void RevokeTablespaceFromGroup(string tablespace, string group)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    command.CommandText = "DELETE FROM SYSACL WHERE (USER_ID IN (SELECT USER_ID FROM ALL_GROUPS WHERE (NAME = ?))) AND (TABLESPACE_ID IN (SELECT TABLESPACE_ID FROM TABLESPACES WHERE (NAME = ?)))";
                    command.Parameters.AddWithValue("?", new HBGroup(_sys_connect, group).Name);
                    command.Parameters.AddWithValue("?", new HBTablespace(_sys_connect, tablespace).Name);
                    command.ExecuteNonQuery();
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Не удалось отозвать у группы {0} доступ к табличному пространству {1} !", group, tablespace), exception);
            }
        }

        public bool IsAllowedForUser(string tablespace, string user)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    // Учитывается только прямое разрешение пользователю, не через группы.
                    command.CommandText = "SELECT TABLESPACES.NAME FROM ((TABLESPACES INNER JOIN SYSACL ON TABLESPACES.TABLESPACE_ID = SYSACL.TABLESPACE_ID) INNER JOIN ALL_USERS ON SYSACL.USER_ID = ALL_USERS.USER_ID) WHERE (SYSACL.PERMISSION = -1) AND (TABLESPACES.NAME = ?) AND (ALL_USERS.NAME = ?)";
                    // Unlike the grant methods, the names are bound exactly as given, so an
                    // unknown user or tablespace gives false rather than an exception.
                    command.Parameters.AddWithValue("?", tablespace);
                    command.Parameters.AddWithValue("?", user);
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        // True when at least one matching row exists; the reader is closed by the
                        // using block before the result is returned.
                        return reader.Read();
                    }
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Не удалось проверить доступ пользователя {0} к табличному пространству {1} !", user, tablespace), exception);
            }
        }

        public bool IsAllowedForGroup(string tablespace, string group)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    // Same as IsAllowedForUser, but it matches names in ALL_GROUPS.
                    command.CommandText = "SELECT TABLESPACES.NAME FROM ((TABLESPACES INNER JOIN SYSACL ON TABLESPACES.TABLESPACE_ID = SYSACL.TABLESPACE_ID) INNER JOIN ALL_GROUPS ON SYSACL.USER_ID = ALL_GROUPS.USER_ID) WHERE (SYSACL.PERMISSION = -1) AND (TABLESPACES.NAME = ?) AND (ALL_GROUPS.NAME = ?)";
                    command.Parameters.AddWithValue("?", tablespace);
                    command.Parameters.AddWithValue("?", group);
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        return reader.Read();
                    }
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Не удалось проверить доступ группы {0} к табличному пространству {1} !", group, tablespace), exception);
            }
        }

        #region Реализация свойств и методов интерфейса IHBTablespaceCollection
        public HBTablespace this[string name]
        {
            // Each access builds a new HBTablespace; nothing is cached.
            get { return new HBTablespace(_sys_connect, name); }
        }

        public IHBTablespaceCollection TablespaceOfUser(string user)
        {
            HBTablespaceCollection collection = CreateHBTablespaceCollection(_sys_connect);
            // Only the filter name is stored; the copy's query runs later, when it is enumerated.
            collection._user = new HBUser(_sys_connect, user).Name;
            return collection;
        }

        public IHBTablespaceCollection TablespaceOfGroup(string group)
        {
            HBTablespaceCollection collection = CreateHBTablespaceCollection(_sys_connect);
            collection._group = new HBGroup(_sys_connect, group).Name;
            return collection;
        }
        #endregion

        #region Реализация свойств и методов интерфейса IEnumerable
        public IEnumerator GetEnumerator()
        {
            // Each foreach gets its own copy with the same filters and its own reader.
            HBTablespaceCollection collection = CreateHBTablespaceCollection(_sys_connect);
            collection._user = _user;
            collection._group = _group;
            // The copy, not this object, becomes the enumerator, so the reader of this object is
            // not disturbed.
            return collection;
        }
        #endregion

        #region Реализация свойств и методов интерфейса IEnumerator
        /// <summary>
        /// Each read builds a new HBTablespace from the NAME column of the row the reader is on.
        /// </summary>
        public object Current
        {
            // Valid only after MoveNext has returned true.
            get { return new HBTablespace(_sys_connect, _enumerator["NAME"].ToString()); }
        }

        public bool MoveNext()
        {
            // The query runs lazily on the first MoveNext.
            if (_enumerator == null) Reset();
            // Read returns false past the last row and keeps doing so until Reset runs the query
            // again.
            return _enumerator.Read();
        }

        public void Reset()
        {
            // The earlier reader is disposed before a new one is opened, so Reset can restart the
            // enumeration.
            if (_enumerator != null) _enumerator.Dispose();
            // The command is disposed at the end of the using block, while the reader it opened
            // stays in _enumerator.
            using (OleDbCommand command = _sys_connect.CreateCommand())
            {
                // Only one filter is set by the TablespaceOf* methods.
                if (string.IsNullOrEmpty(_user) && string.IsNullOrEmpty(_group))
                {
                    command.CommandText = "SELECT NAME FROM TABLESPACES";
                }
                else if (string.IsNullOrEmpty(_group))
                {
                    // User filter: only SYSACL rows granted directly to that user with PERMISSION
                    // -1, not rows through the user's groups.
                    command.CommandText = "SELECT TABLESPACES.NAME FROM ((TABLESPACES INNER JOIN SYSACL ON TABLESPACES.TABLESPACE_ID = SYSACL.TABLESPACE_ID) INNER JOIN ALL_USERS ON SYSACL.USER_ID = ALL_USERS.USER_ID) WHERE (SYSACL.PERMISSION = -1) AND (ALL_USERS.NAME = ?)";
                    command.Parameters.AddWithValue("?", _user);
                }
                else
                {
                    // Group filter: SYSACL rows granted to that group with PERMISSION -1.
                    command.CommandText = "SELECT TABLESPACES.NAME FROM ((TABLESPACES INNER JOIN SYSACL ON TABLESPACES.TABLESPACE_ID = SYSACL.TABLESPACE_ID) INNER JOIN ALL_GROUPS ON SYSACL.USER_ID = ALL_GROUPS.USER_ID) WHERE (SYSACL.PERMISSION = -1) AND (ALL_GROUPS.NAME = ?)";
                    command.Parameters.AddWithValue("?", _group);
                }
                // The reader stays open until the next Reset or Dispose.
                _enumerator = command.ExecuteReader();
            }
        }
        #endregion

        #region Реализация свойств и методов ServicedComponent
        protected override void Dispose(bool disposing)
        {
            // Only the reader is released; the connection belongs to the caller.
            if (disposing && (_enumerator != null)) _enumerator.Dispose();
            // base.Dispose runs whether or not a reader was open.
            base.Dispose(disposing);
        }
        #endregion

        #region Поля
        private OleDbConnection _sys_connect = null;
        /// <summary>
        /// Null until the first MoveNext or Reset.
        /// </summary>
        private OleDbDataReader _enumerator = null;
        /// <summary>
        /// Both filters start empty, which Reset treats as no filter; null is treated the same
        /// through IsNullOrEmpty.
        /// </summary>
        private string _user = string.Empty;
        private string _group = string.Empty;
        #endregion
    }
}
