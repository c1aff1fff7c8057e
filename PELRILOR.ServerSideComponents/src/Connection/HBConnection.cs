/*
 * Opens a user session against an OLE DB system database whose location comes from the registry,
 * checks the user's name and password hash there, and hands out objects bound to either that
 * database or a per-tablespace one. Open must run first: it opens the system connection and stores
 * the name and hash. Every later factory or administrative call re-checks these against the USERS
 * table. Role membership is resolved transitively through DBA_ROLE_PRIVS, and it decides both
 * which tablespaces may be selected and who counts as an administrator. SetWorkTablespace opens
 * the second connection that CreateCommand and the IHBFactory members depend on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;
using Microsoft.Win32;
using PELRILOR.ServerSideComponents.Security;

namespace PELRILOR.ServerSideComponents.Connection
{
    [Transaction(TransactionOption.NotSupported)]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Description("HB 2.0 Connection")]
    [ComDefaultInterface(typeof(IHBConnection))]
    [Guid("C87FB679-A216-428a-A312-DD1A3C993E41")]
    public class HBConnection : ServicedComponent, IHBConnection, IHBFactory
    {
        /// <summary>
        /// Connection to the system database holding USERS, SYSACL, TABLESPACES and DBA_ROLE_PRIVS;
        /// used for authentication, role lookup and the administrative collections.
        /// </summary>
        OleDbConnection _sys_connect;

        /// <summary>
        /// Connection to the data file of the tablespace chosen in SetWorkTablespace; null until
        /// then and after Close.
        /// </summary>
        OleDbConnection _app_connect;

        string _user_name;

        /// <summary>
        /// Hash of the session password, kept so each later call can be re-authenticated without
        /// the plain password.
        /// </summary>
        string _passw_hash;

        public HBConnection()
        {
            // Without the registry key or its data_dir value the CommonApplicationData default is
            // used, as in the installer; the key is closed once read.
            string data_dir = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\VELVAVEL\HB 2.0", "data_dir", null) ??
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\VELVAVEL\HB 2.0";

            OleDbConnectionStringBuilder connect_builder = new OleDbConnectionStringBuilder();
            // The provider comes from a UDL file matching the process bitness; for example, with
            // data_dir C:\Data a 64-bit process gets File Name=C:\Data\hb_connect_x64.udl.
            connect_builder.FileName = string.Format(@"{0}\hb_connect_{1}.udl", data_dir, IntPtr.Size == 8 ? "x64" : "x86");
            connect_builder.DataSource = string.Format(@"{0}\hb_dbms.mdb", data_dir);

            // The connection is only built here; Open opens it.
            _sys_connect = new OleDbConnection(connect_builder.ConnectionString);
        }

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        /// <param name="disposing">Указывает на то, требуется ли освободить оба типа ресурсов.</param>
        protected override void Dispose(bool disposing)
        {
            // Close releases both connections, so disposing also ends the session.
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        #region Implementation of IHBStorageDispatchAccess
        public void Open(string userName, string password)
        {
            // A second Open on a live session is refused rather than replacing the stored user.
            if (_sys_connect.State == ConnectionState.Open)
            {
                throw new HBException(@"Подключение уже открыто");
            }
            _sys_connect.Open();
            _user_name = userName;
            _passw_hash = HBUser.GetPasswHash(password);
            try
            {
                // Open itself has no AdministratorPrivileges attribute, so only the name and hash
                // are checked here, not ROOT membership.
                Authentification();
            }
            catch (HBException)
            {
                // A failed check closes the connection again, so Open may be retried.
                _sys_connect.Close();
                throw;
            }
        }

        public void Close()
        {
            // Both connections are disposed and set to null, the tablespace one first.
            if (_app_connect != null)
            {
                _app_connect.Dispose();
                _app_connect = null;
            }
            if (_sys_connect != null)
            {
                _sys_connect.Dispose();
                _sys_connect = null;
            }
        }

        public List<string> GetAvailableTablespace()
        {
            List<string> ret_val = new List<string>();
            try
            {
                // получение всех ролей субъекта
                List<string> members = GetAllGrantedRoles(_user_name, null);

                foreach (string member in members)
                {
                    using (OleDbCommand sys_command = _sys_connect.CreateCommand())
                    {
                        // Selects the tablespaces that SYSACL grants to this user or role with
                        // PERMISSION equal to -1.
                        sys_command.CommandText =
                            @"SELECT TABLESPACES.NAME FROM ((TABLESPACES INNER JOIN SYSACL ON TABLESPACES.TABLESPACE_ID = SYSACL.TABLESPACE_ID) INNER JOIN USERS ON SYSACL.USER_ID = USERS.USER_ID) WHERE (SYSACL.PERMISSION = -1) AND (USERS.NAME = ?)";
                        sys_command.Parameters.AddWithValue(@"?", member);
                        using (OleDbDataReader reader = sys_command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A tablespace reachable through several roles is listed once, in
                                // the order first met.
                                if (!ret_val.Contains(reader[@"NAME"].ToString()))
                                {
                                    ret_val.Add(reader[@"NAME"].ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (OleDbException ex)
            {
                throw new HBException(@"Ошибка получения списка доступных табличных пространств", ex);
            }
            return ret_val;
        }

        public void SetWorkTablespace(string tablespace)
        {
            try
            {
                // The HBTablespace object supplies the canonical name and the data file path for
                // the requested tablespace.
                HBTablespace hb_tablespace = new HBTablespace(_sys_connect, tablespace);

                // The check uses the name read back from HBTablespace rather than the argument,
                // and calls GetAvailableTablespace, whose HBException passes through this method
                // unchanged.
                if (!GetAvailableTablespace().Contains(hb_tablespace.Name))
                {
                    throw new HBException(string.Format(@"Табличное пространство {0} запрещено для текушего пользователя", tablespace));
                }
                if (_app_connect != null && _app_connect.State == ConnectionState.Open)
                {
                    _app_connect.Dispose();
                }

                // Copying the system connection string keeps the same UDL provider; only the data
                // source is switched to the tablespace file.
                OleDbConnectionStringBuilder connect_builder = new OleDbConnectionStringBuilder(_sys_connect.ConnectionString);
                connect_builder.DataSource = hb_tablespace.DataFile;

                _app_connect = new OleDbConnection(connect_builder.ConnectionString);
                _app_connect.Open();
            }
            catch (OleDbException ex)
            {
                throw new HBException(@"Ошибка установки табличного пространства", ex);
            }
        }

        public OleDbCommand CreateCommand()
        {
            try
            {
                // Commands run against the tablespace database, so SetWorkTablespace must have
                // succeeded first.
                if (_app_connect != null)
                {
                    return _app_connect.CreateCommand();
                }
                else
                {
                    throw new HBException(@"Не установлено текущее табличное пространство");
                }
            }
            catch (OleDbException ex)
            {
                // The OleDbException is rewrapped with its message only.
                throw new HBException(ex.Message);
            }
        }

        public string ServerVersion
        {
            get
            {
                try
                {
                    // Reads the assembly's AssemblyProduct attribute; when the attribute is absent
                    // the empty array raises IndexOutOfRangeException, which yields an empty
                    // string.
                    return ((AssemblyProductAttribute)this.GetType().Assembly.
                        GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0]).Product;
                }
                catch (NullReferenceException)
                {
                    return string.Empty;
                }
                catch (IndexOutOfRangeException)
                {
                    return string.Empty;
                }
            }
        }
        #endregion
        #region IHBUser Members
        /// <summary>
        /// Смена пароля текущего пользователя.
        /// </summary>
        /// <param name="oldPassw">Старый пароль.</param>
        /// <param name="newPassw">Новый пароль.</param>
        public void ChangePassword(string oldPassw, string newPassw)
        {
            // The current password is verified before any change is made.
            Authentification();
            using (HBUserCollection hb_users = HBUserCollection.CreateHBUserCollection(_sys_connect))
            {
                hb_users.ChangePassw(_user_name, oldPassw, newPassw);
            }
            // The stored hash is replaced after the change so that later Authentification calls,
            // which compare against it, keep succeeding.
            _passw_hash = HBUser.GetPasswHash(newPassw);
        }
        #endregion
        #region IHBAdvanced
        /// <summary>
        /// Authentification reads this attribute from its caller's frame and then requires the ROOT
        /// role.
        /// </summary>
        [AdministratorPrivileges]
        public IHBUserCollection CreateHBUserCollection()
        {
            Authentification();
            return HBUserCollection.CreateHBUserCollection(_sys_connect);
        }

        [AdministratorPrivileges]
        public IHBGroupCollection CreateHBGroupCollection()
        {
            Authentification();
            return HBGroupCollection.CreateHBGroupCollection(_sys_connect);
        }

        [AdministratorPrivileges]
        public IHBTablespaceCollection CreateHBTablespaceCollection()
        {
            Authentification();
            return HBTablespaceCollection.CreateHBTablespaceCollection(_sys_connect);
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Confirms that the stored name and hash still match exactly one USERS row, then enforces
        /// ROOT membership when the calling method demands it.
        /// </summary>
        private void Authentification()
        {
            try
            {
                using (OleDbCommand command = _sys_connect.CreateCommand())
                {
                    command.CommandText = @"SELECT COUNT(*) AS Expr1 FROM USERS WHERE (NAME = ?) AND (PASSW = ?)";
                    command.Parameters.AddWithValue(@"?", _user_name);
                    command.Parameters.AddWithValue(@"?", _passw_hash);
                    // Exactly one match is required: zero rows, or two rows with the same name and
                    // hash, both fail.
                    if ((int)command.ExecuteScalar() != 1)
                    {
                        throw new HBException(string.Format(@"Неверное имя пользователя или пароль!", _user_name));
                    }
                }
            }
            catch (OleDbException ex)
            {
                throw new HBException(string.Format(@"Ошибка проверки подленности пользователя"), ex);
            }

            // StackFrame(1) is the method that called Authentification, so the attribute check
            // applies to that caller. This only works while each privileged method calls
            // Authentification directly.
            object[] att = new StackFrame(1).GetMethod().GetCustomAttributes(typeof(AdministratorPrivilegesAttribute), false);
            if (att.Length > 0 && ((AdministratorPrivilegesAttribute)att[0]).IsNeed)
            {
                // The role list includes the user's own name, so the test succeeds when any name
                // in the list equals ROOT.
                if (!GetAllGrantedRoles(_user_name, null).Contains(@"ROOT"))
                {
                    throw new HBException(@"Недостаточно полномочий, необходимы полномочия группы ""ROOT""");
                }
            }
        }
        #endregion
        #region Utility methods
        /// <summary>
        /// Performs a depth-first walk of role grants, accumulating into a single shared list. For
        /// example, if alice is granted G1 and G1 is granted ROOT, the result is [alice, G1, ROOT].
        /// </summary>
        private List<string> GetAllGrantedRoles(string grantee, List<string> startGroups)
        {
            try
            {
                List<string> all_granted_roles = startGroups == null ? new List<string>() : startGroups;
                // The grantee is added before its grants are read, so a cycle such as G1 to G2 to
                // G1 stops when G1 is found already present.
                all_granted_roles.Add(grantee);

                using (OleDbCommand sys_command = _sys_connect.CreateCommand())
                {
                    sys_command.CommandText = @"SELECT GRANTED_ROLE FROM DBA_ROLE_PRIVS WHERE (GRANTEE = ?)";
                    sys_command.Parameters.AddWithValue(@"?", grantee);
                    using (OleDbDataReader reader = sys_command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (!all_granted_roles.Contains(reader[@"GRANTED_ROLE"].ToString()))
                            {
                                // The recursive call appends to the same list; its return value is
                                // not needed.
                                GetAllGrantedRoles(reader[@"GRANTED_ROLE"].ToString(), all_granted_roles);
                            }
                        }
                    }
                }
                return all_granted_roles;
            }
            catch (OleDbException ex)
            {
                throw new HBException(string.Format(@"Ошибка получения полномочий субъекта"), ex);
            }
        }
        #endregion
        #region IHBFactory Members

        public IHBExpenses CreateExpenses()
        {
            Authentification();
            // Passes the tablespace connection, which stays null until SetWorkTablespace has run;
            // these factory methods authenticate but do not require ROOT.
            return HBExpenses.CreateHBExpenses(_app_connect);
        }

        public IHBProfits CreateProfits()
        {
            Authentification();
            return HBProfits.CreateHBProfits(_app_connect);
        }

        public IHBCurrency CreateCurrency()
        {
            Authentification();
            return HBCurrency.CreateHBCurrency(_app_connect);
        }

        public IHBDeposits CreateDeposits()
        {
            Authentification();
            return HBDeposits.CreateHBDeposits(_app_connect);
        }

        public IHBLiabilities CreateLiabilities()
        {
            Authentification();
            return HBLiabilities.CreateHBLiabilities(_app_connect);
        }

        #endregion
    }
}
