/*
 * Manages groups kept as rows in the USERS table over an OleDb connection supplied by the caller,
 * and serves as its own enumerator. Add, remove, grant and revoke each run one parameterized
 * command and rethrow any OleDbException as an HBException. Listing is driven by three filter
 * fields: GroupsOfUser, GroupsOfGroup and GroupsOfTablespace each return a fresh collection with
 * one filter set. GetEnumerator copies the filters into yet another instance, and Reset picks the
 * query by which filter is filled. MoveNext opens the reader lazily, and Dispose releases it.
 */
using System;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Collections;
using System.Data.OleDb;

namespace PELRILOR.ServerSideComponents.Security
{
    /// <summary>
    /// Коллекция групп
    /// </summary>
    [Guid("C30191F3-BE88-4105-9406-E4143936EED0"), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IHBGroupCollection)), ComVisible(true)]
    [Transaction(TransactionOption.NotSupported), Description("PELRILOR 2.0 Groups Management"), PrivateComponent()]
    public sealed class HBGroupCollection : ServicedComponent, IHBGroupCollection, IEnumerable, IEnumerator
    {
        /// <summary>
        /// Builds a collection around the given connection. The connection is only stored here and
        /// is not closed by Dispose.
        /// </summary>
        public static HBGroupCollection CreateHBGroupCollection(OleDbConnection connection)
        {
            HBGroupCollection collection = new HBGroupCollection();
            collection.InitializeComponent(connection);
            return collection;
        }

        private void InitializeComponent(OleDbConnection connection)
        {
            _sys_connect = connection;
        }

        /// <summary>
        /// The name is uppercased both for the stored row and for the returned HBGroup. TYPE is
        /// written as 1, the same value RemoveGroup filters on, and CTIME comes from the database's
        /// NOW().
        /// </summary>
        public HBGroup AddGroup(string name)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    command.CommandText = "INSERT INTO USERS (NAME, TYPE, CTIME) VALUES (?, 1, NOW())";
                    command.Parameters.AddWithValue("?", name.ToUpper());
                    command.ExecuteNonQuery();
                    return new HBGroup(_sys_connect, name.ToUpper());
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Не удалось создать группу {0}", name.ToUpper()), exception);
            }
        }

        public void RemoveGroup(string name)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    // Only rows with TYPE 1 are deleted, and the row named ROOT never is. If no
                    // row is affected (unknown name, a non-group row, or ROOT), an HBException is
                    // raised just as for a database error.
                    command.CommandText = "DELETE FROM USERS WHERE (TYPE = 1) AND (NAME = ?) AND (NAME <> 'ROOT')";
                    command.Parameters.AddWithValue("?", name);
                    if (command.ExecuteNonQuery() == 0)
                    {
                        throw new HBException(string.Format("Не удалось удалить пользователя {0}", name.ToUpper()));
                    }
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Не удалось удалить пользователя {0}", name.ToUpper()), exception);
            }
        }

        public void GrantGroup(string group, string grantee)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    // OleDb parameters are positional, so grantee must be added before the group
                    // name. The cross join of the two subqueries inserts one row per matching
                    // pair. If either name matches nothing, no row is inserted and no error is
                    // raised.
                    command.CommandText = "INSERT INTO SYSAUTHS (GRANTEE_ID, PRIVILEGE_ID) SELECT derivedtbl_1.USER_ID AS GRANTEE, derivedtbl_2.USER_ID AS PRIVILEGE FROM (SELECT USER_ID FROM USERS WHERE (NAME = ?)) derivedtbl_1, (SELECT USER_ID FROM USERS USERS_1 WHERE (NAME = ?)) derivedtbl_2";
                    command.Parameters.AddWithValue("?", grantee);
                    command.Parameters.AddWithValue("?", new HBGroup(_sys_connect, group).Name);
                    command.ExecuteNonQuery();
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Не удалось добавить пользователя {0} в группу {1} !", grantee, group), exception);
            }
        }

        public void RevokeGroup(string group, string grantee)
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    // Parameter order must match the placeholders, grantee first. If nothing
                    // matches, the delete silently affects zero rows.
                    command.CommandText = "DELETE FROM SYSAUTHS WHERE (GRANTEE_ID IN (SELECT USER_ID FROM USERS WHERE (NAME = ?))) AND (PRIVILEGE_ID IN (SELECT USER_ID FROM USERS USERS_1 WHERE (NAME = ?)))";
                    command.Parameters.AddWithValue("?", grantee);
                    command.Parameters.AddWithValue("?", new HBGroup(_sys_connect, group).Name);
                    command.ExecuteNonQuery();
                }
            }
            catch (OleDbException exception)
            {
                throw new HBException(string.Format("Пользователя {0} не удалось удалить из группы {1} !", grantee, group), exception);
            }
        }

        #region Реализация свойств и методов интерфейса IHBGroupCollection
        /// <summary>
        /// Issues no query of its own and returns a new HBGroup for the name.
        /// </summary>
        public HBGroup this[string name]
        {
            get { return new HBGroup(_sys_connect, name); }
        }

        public IHBGroupCollection GroupsOfUser(string name)
        {
            // The new collection shares this connection. Only _user is set and the other filters
            // stay empty, which makes Reset choose the per-user query.
            HBGroupCollection collection = CreateHBGroupCollection(_sys_connect);
            collection._user = new HBUser(_sys_connect, name).Name;
            return collection;
        }

        public IHBGroupCollection GroupsOfGroup(string name)
        {
            HBGroupCollection collection = CreateHBGroupCollection(_sys_connect);
            collection._group = new HBGroup(_sys_connect, name).Name;
            return collection;
        }

        public IHBGroupCollection GroupsOfTablespace(string name)
        {
            HBGroupCollection collection = CreateHBGroupCollection(_sys_connect);
            collection._tablespace = new HBTablespace(_sys_connect, name).Name;
            return collection;
        }
        #endregion

        #region Реализация свойств и методов интерфейса IEnumerable
        public IEnumerator GetEnumerator()
        {
            // Each call returns a separate instance with its own reader, so two loops over the
            // same collection do not share a cursor. The returned object is the enumerator itself.
            HBGroupCollection collection = CreateHBGroupCollection(_sys_connect);
            collection._group = _group;
            collection._tablespace = _tablespace;
            collection._user = _user;
            return collection;
        }
        #endregion

        #region Реализация свойств и методов интерфейса IEnumerator
        public object Current
        {
            // Meaningful only after MoveNext has returned true. It reads the NAME column of the
            // current row and wraps it in a new HBGroup on every access.
            get { return new HBGroup(_sys_connect, _enumerator["NAME"].ToString()); }
        }

        public bool MoveNext()
        {
            // The first MoveNext runs the query; later calls just advance the open reader.
            if (_enumerator == null) Reset();
            return _enumerator.Read();
        }

        public void Reset()
        {
            // Any earlier reader is disposed before the query is re-run, so that calling Reset
            // again restarts from the first row.
            if (_enumerator != null) _enumerator.Dispose();
            // Disposing the command at the end of the block leaves the reader it produced stored
            // in _enumerator.
            using (OleDbCommand command = _sys_connect.CreateCommand())
            {
                // Nothing set lists all groups. Only _group set (for example
                // GroupsOfGroup("ADMINS")) lists the group grantees of that role. Only _user set
                // lists the roles granted to that user. Any other combination falls to the
                // tablespace query.
                if (string.IsNullOrEmpty(_group) && string.IsNullOrEmpty(_tablespace) && string.IsNullOrEmpty(_user))
                {
                    command.CommandText = "SELECT NAME FROM ALL_GROUPS";
                }
                else if (string.IsNullOrEmpty(_tablespace) && string.IsNullOrEmpty(_user))
                {
                    command.CommandText = "SELECT DBA_ROLE_PRIVS.GRANTEE AS NAME FROM (DBA_ROLE_PRIVS INNER JOIN ALL_GROUPS ON DBA_ROLE_PRIVS.GRANTEE = ALL_GROUPS.NAME) WHERE (DBA_ROLE_PRIVS.GRANTED_ROLE = ?)";
                    command.Parameters.AddWithValue("?", _group);
                }
                else if (string.IsNullOrEmpty(_tablespace) && string.IsNullOrEmpty(_group))
                {
                    command.CommandText = "SELECT DBA_ROLE_PRIVS.GRANTED_ROLE AS NAME FROM (DBA_ROLE_PRIVS INNER JOIN ALL_USERS ON DBA_ROLE_PRIVS.GRANTEE = ALL_USERS.NAME) WHERE (DBA_ROLE_PRIVS.GRANTEE = ?)";
                    command.Parameters.AddWithValue("?", _user);
                }
                else
                {
                    command.CommandText = "SELECT ALL_GROUPS.NAME FROM ((SYSACL INNER JOIN TABLESPACES ON SYSACL.TABLESPACE_ID = TABLESPACES.TABLESPACE_ID) INNER JOIN ALL_GROUPS ON SYSACL.USER_ID = ALL_GROUPS.USER_ID) WHERE (TABLESPACES.NAME = ?)";
                    command.Parameters.AddWithValue("?", _tablespace);
                }
                _enumerator = command.ExecuteReader();
            }
        }
        #endregion

        #region Реализация свойств и методов ServicedComponent
        protected override void Dispose(bool disposing)
        {
            // The reader is released only on an explicit dispose; the connection is left as it is.
            if (disposing && (_enumerator != null)) _enumerator.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region Поля
        private OleDbConnection _sys_connect = null;
        private OleDbDataReader _enumerator = null;
        /// <summary>
        /// An empty string means the filter is not applied; see Reset.
        /// </summary>
        private string _group = string.Empty;
        private string _user = string.Empty;
        private string _tablespace = string.Empty;
        #endregion
    }
}
