/*
 * Manages user accounts in a USERS table over a shared OleDb connection, and lists user names from
 * ALL_USERS, optionally narrowed to one group or one tablespace. HBUserCollection is both the
 * enumerable and its own enumerator: GetEnumerator returns a fresh instance carrying the same
 * filters, and MoveNext opens a data reader through Reset on first use. UsersOfGroup and
 * UsersOfTablespace resolve the name through HBGroup or HBTablespace and store the result as the
 * filter. OleDb failures are rethrown as HBException with the uppercased user name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace PELRILOR.ServerSideComponents.Security
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IHBUserCollection))]
	[ComVisible(true)]
	[Description("PELRILOR 2.0 Users Management")]
	[Guid("41CADFC4-252B-4984-B36D-C012762386BA")]
	[PrivateComponent]
	[Transaction(TransactionOption.NotSupported)]
	public sealed class HBUserCollection : ServicedComponent, IHBUserCollection, IEnumerable, IEnumerator
	{
		public HBUserCollection() { }
		/// <summary>
		/// The parameterless constructor leaves the connection null, so working instances are built
		/// here.
		/// </summary>
		public static HBUserCollection CreateHBUserCollection(OleDbConnection connection) {
			HBUserCollection res = new HBUserCollection();
			res.InitializeComponent(connection);
			return res;
		}

		private void InitializeComponent(OleDbConnection connection) {
			_sys_connect = connection;
		}

		public HBUser AddUser(String name, String passw) {
			try
			{
				using (OleDbCommand addUser = _sys_connect.CreateCommand())
				{
					// OleDb parameters are positional, so the AddWithValue calls must follow the
					// order of the question marks. TYPE 0 is the value RemoveUser requires, while
					// HBGroup looks up TYPE 1 rows.
					addUser.CommandText = "INSERT INTO USERS (NAME, TYPE, PASSW, CTIME) VALUES (?, 0, ?, NOW())";
					addUser.Parameters.AddWithValue("?", name.ToUpper());
					addUser.Parameters.AddWithValue("?", HBUser.GetPasswHash(passw));
					addUser.ExecuteNonQuery();
				}
				return new HBUser(_sys_connect, name.ToUpper());
			}
			catch (OleDbException ex)
			{
				throw new HBException(String.Format("Не удалось создать пользователя {0}", name.ToUpper()), ex);
			}
		}

		public void RemoveUser(String name)
		{
			try
			{
				using (OleDbCommand delUser = _sys_connect.CreateCommand())
				{
					// Only TYPE 0 rows can be deleted, and never ADMIN. A call with "admin" is
					// uppercased to ADMIN and matches nothing, so zero rows are affected and an
					// HBException is thrown. That exception is not an OleDbException, so it passes
					// the catch below unchanged.
					delUser.CommandText = "DELETE FROM USERS WHERE (TYPE = 0) AND (NAME = ?) AND (NAME <> 'ADMIN')";
					delUser.Parameters.AddWithValue("?", name.ToUpper());
					if (delUser.ExecuteNonQuery() == 0)
					{
						throw new HBException(String.Format("Не удалось удалить пользователя {0}", name.ToUpper()));
					}
				}
			}
			catch (OleDbException ex)
			{
				throw new HBException(String.Format("Не удалось удалить пользователя {0}", name.ToUpper()), ex);
			}
		}

		public void ChangePassw(String name, String newPassw)
		{
			try
			{
				using (OleDbCommand updUser = _sys_connect.CreateCommand())
				{
					// There is no check of the old password and no TYPE filter. An unknown name
					// updates zero rows without any error.
					updUser.CommandText = "UPDATE USERS SET PASSW = ? WHERE (NAME = ?)";
					updUser.Parameters.AddWithValue("?", HBUser.GetPasswHash(newPassw));
					updUser.Parameters.AddWithValue("?", name.ToUpper());
					updUser.ExecuteNonQuery();
				}
			}
			catch (OleDbException ex)
			{
				throw new HBException(String.Format("Не удалось изменить пароль для пользователя {0}", name.ToUpper()), ex);
			}
		}

		public void ChangePassw(String name, String oldPassw, String newPassw)
		{
			try
			{
				// The stored hash is compared with the hash of the supplied old password. A
				// mismatch throws an HBException, which the OleDb catch does not wrap.
				if (this[name].PasswHash == HBUser.GetPasswHash(oldPassw))
				{
					using (OleDbCommand updUser = _sys_connect.CreateCommand())
					{
						updUser.CommandText = "UPDATE USERS SET PASSW = ? WHERE (NAME = ?)";
						updUser.Parameters.AddWithValue("?", HBUser.GetPasswHash(newPassw));
						updUser.Parameters.AddWithValue("?", name.ToUpper());
						updUser.ExecuteNonQuery();
					}
				}
				else
				{
					throw new HBException("Неверно указан старый пароль");
				}
			}
			catch (OleDbException ex)
			{
				throw new HBException(String.Format("Не удалось изменить пароль для пользователя {0}", name.ToUpper()), ex);
			}
		}

		/// <summary>
		/// Each access builds a new HBUser from the connection. Nothing is cached.
		/// </summary>
		public HBUser this[String name] { get { return new HBUser(_sys_connect, name); } }

		public IHBUserCollection UsersOfGroup(String name)
		{
			HBUserCollection res = CreateHBUserCollection(_sys_connect);
			res._group = new HBGroup(_sys_connect, name).Name;
			return res;
		}

		public IHBUserCollection UsersOfTablespace(String name)
		{
			HBUserCollection res = CreateHBUserCollection(_sys_connect);
			res._tablespace = new HBTablespace(_sys_connect, name).Name;
			return res;
		}

		/// <summary>
		/// Each enumeration gets its own instance and reader, copying only the group and tablespace
		/// filters.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			HBUserCollection res = CreateHBUserCollection(_sys_connect);
			res._group = _group;
			res._tablespace = _tablespace;
			return res;
		}

		/// <summary>
		/// Valid only after MoveNext has returned true. It reads the NAME column of the reader's
		/// current row.
		/// </summary>
		public Object Current { get { return new HBUser(_sys_connect, _enumerator["NAME"].ToString()); } }

		/// <summary>
		/// On the first call the reader is opened through Reset. Once Read returns false, later
		/// calls keep returning false until Reset runs again.
		/// </summary>
		public Boolean MoveNext()
		{
			if (_enumerator == null) {
				Reset();
			}
			return _enumerator.Read();
		}

		public void Reset()
		{
			if (_enumerator != null) {
				_enumerator.Dispose();
			}
			// The command is disposed, but the reader stays open on the connection until the next
			// Reset or Dispose. If both filters are set, the tablespace query is used.
			using (OleDbCommand getUsers = _sys_connect.CreateCommand())
			{
				if (String.IsNullOrEmpty(_group) && String.IsNullOrEmpty(_tablespace))
				{
					getUsers.CommandText = "SELECT NAME FROM ALL_USERS";
				}
				else if (String.IsNullOrEmpty(_tablespace))
				{
					getUsers.CommandText = "SELECT DBA_ROLE_PRIVS.GRANTEE AS NAME FROM (DBA_ROLE_PRIVS INNER JOIN ALL_USERS ON DBA_ROLE_PRIVS.GRANTEE = ALL_USERS.NAME) WHERE (DBA_ROLE_PRIVS.GRANTED_ROLE = ?)";
					getUsers.Parameters.AddWithValue("?", _group);
				}
				else
				{
					getUsers.CommandText = "SELECT ALL_USERS.NAME FROM ((SYSACL INNER JOIN TABLESPACES ON SYSACL.TABLESPACE_ID = TABLESPACES.TABLESPACE_ID) INNER JOIN ALL_USERS ON SYSACL.USER_ID = ALL_USERS.USER_ID) WHERE (TABLESPACES.NAME = ?)";
					getUsers.Parameters.AddWithValue("?", _tablespace);
				}
				_enumerator = getUsers.ExecuteReader();
			}
		}

		/// <summary>
		/// The reader is closed only when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (_enumerator != null)) {
				_enumerator.Dispose();
			}
			base.Dispose(disposing);
		}

		private OleDbConnection _sys_connect;
		private OleDbDataReader _enumerator;

		private String _group;
		private String _tablespace;
	}

	[Serializable]
	[ComVisible(true)]
	public struct HBGroup
	{
		private String _name;

		/// <summary>
		/// Throws when no TYPE 1 row has exactly this name. The stored name is the value read back
		/// from the database.
		/// </summary>
		public HBGroup(OleDbConnection connection, String name)
		{
			using (OleDbCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT NAME FROM USERS WHERE (TYPE = 1) AND (NAME = ?)";
				command.Parameters.AddWithValue("?", name);
				using (OleDbDataReader data = command.ExecuteReader())
				{
					if (data.Read()) {
						_name = data["NAME"].ToString();
					} else {
						throw new HBException(String.Format("Группы {0} не существует!", name));
					}
				}
			}
		}

		public String Name { get { return _name; } }

		public override string ToString()
		{
			return _name;
		}
	}
}
