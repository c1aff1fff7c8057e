/*
 * Sets up the server data in a fixed order: the registry value gives the data folder, the folder
 * is made, the system database is built from its schema, and then, over one OleDb connection to
 * it, the group, the admin user, their membership, the first user database, its registration and
 * its grant are added. Each step first checks whether its result is already there and writes only
 * when it is absent, so a second run changes nothing that exists and prints the "exists" lines.
 * Any exception stops the remaining steps, prints its message and makes the exit code 1.
 */
using System;
using System.Data.OleDb;
using System.IO;
using Microsoft.Win32;
using PELRILOR.ServerSideComponents.Security;

namespace HB.Ssc.Install
{
    /// <summary>
    /// Setup of the HB 2.0 server components: creates what is absent and leaves what exists: the
    /// registry value data_dir, the data folder, the system database hb_dbms.mdb with the user ADMIN
    /// in the group ROOT, and a first user database HOME (home.mdb) granted to ROOT. The databases
    /// are made from the schema files beside this program. One line is printed for each step.
    /// </summary>
    internal static class Program
    {
        const string KeyName = @"SOFTWARE\VELVAVEL\HB 2.0";
        const string AdminName = "ADMIN";
        const string AdminPassword = "admin";
        const string RootName = "ROOT";
        const string FirstName = "HOME";
        const string FirstFile = "home.mdb";

        static int Main(string[] args)
        {
            try
            {
                // Must come first: it creates the registry value when it is absent, and every path
                // below is built from the value it returns.
                string data_dir = _DataDir();

                // The registry value is a Windows path; the converted form is used for the folder
                // and for first_file, while sys_file keeps backslashes because CreateDataFile
                // converts the path itself and the OleDb data source takes it as stored.
                string local_dir = _Local(data_dir);
                if (Directory.Exists(local_dir))
                {
                    Console.WriteLine("Data folder {0}: exists", local_dir);
                }
                else
                {
                    Directory.CreateDirectory(local_dir);
                    Console.WriteLine("Data folder {0}: created", local_dir);
                }

                // The system database is named as HBConnection names it.
                string sys_file = data_dir + @"\hb_dbms.mdb";
                // An existing file is not touched, so users and grants added by an earlier run are
                // kept.
                _CreateDatabase(sys_file, "hb_dbms.sql");

                OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
                builder.DataSource = sys_file;
                using (OleDbConnection connection = new OleDbConnection(builder.ConnectionString))
                {
                    connection.Open();
                    // Order matters: _Grant's INSERT … SELECT finds both USERS rows by name and
                    // needs ROLES.TYPE = 1, so the group and the user must exist before it runs.
                    _AddUser(connection, RootName, 1, null);
                    // A group gets a null password; the user row stores the hash from
                    // HBUser.GetPasswHash, not the plain text.
                    _AddUser(connection, AdminName, 0, HBUser.GetPasswHash(AdminPassword));
                    _Grant(connection, AdminName, RootName);

                    string first_file = Path.Combine(local_dir, FirstFile);
                    // The user database is made in the local data folder, and this same path
                    // string is what TABLESPACES.DATAFILE stores.
                    _CreateDatabase(first_file, "tablespace.sql");
                    _AddTablespace(connection, FirstName, first_file);
                    _GrantTablespace(connection, FirstName, RootName);
                }
                Console.WriteLine("Done.");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: {0}", ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// The registry key and its data_dir value; an absent value gets the default that
        /// HBConnection uses.
        /// </summary>
        static string _DataDir()
        {
            // Opened writable; a missing key gives null, and a missing value makes GetValue return
            // null, and both cases fall through to the creation below.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyName, true))
            {
                if (key != null && key.GetValue("data_dir") != null)
                {
                    Console.WriteLine(@"Registry HKLM\{0}: exists, data_dir = {1}", KeyName, key.GetValue("data_dir"));
                    return (string)key.GetValue("data_dir");
                }
            }
            // CreateSubKey opens the key when it already exists, so an existing key without
            // data_dir only gets the value added.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                string data_dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\VELVAVEL\HB 2.0";
                key.SetValue("data_dir", data_dir);
                Console.WriteLine(@"Registry HKLM\{0}: data_dir = {1} set", KeyName, data_dir);
                return data_dir;
            }
        }

        /// <summary>
        /// A Windows path such as DIR\hb_dbms.mdb names the file in DIR on this system.
        /// </summary>
        static string _Local(string path)
        {
            // Example: on a system whose separator is '/', "C:\data\x" becomes "C:/data/x"; on
            // Windows the path comes back unchanged.
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        static void _CreateDatabase(string file, string schema)
        {
            Console.WriteLine(HBTablespaceCollection.CreateDataFile(file, schema) ? "Database {0}: created from {1}" : "Database {0}: exists", _Local(file), schema);
        }

        /// <summary>
        /// Each value becomes one positional "?" parameter in the order given, because OleDb binds
        /// parameters by position, not by name.
        /// </summary>
        static int _Count(OleDbConnection connection, string sql, params object[] values)
        {
            using (OleDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (object value in values)
                {
                    command.Parameters.AddWithValue("?", value);
                }
                // COUNT(*) yields a single value; Convert.ToInt32 accepts whichever numeric type
                // the provider returns for it.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        static void _Execute(OleDbConnection connection, string sql, params object[] values)
        {
            using (OleDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (object value in values)
                {
                    command.Parameters.AddWithValue("?", value);
                }
                command.ExecuteNonQuery();
            }
        }

        static void _AddUser(OleDbConnection connection, string name, int type, string passwHash)
        {
            // TYPE 0 marks a user and any other value a group, both in USERS; the name check below
            // covers both kinds, so a user and a group are not given the same name here.
            string kind = type == 0 ? "User" : "Group";
            if (_Count(connection, "SELECT COUNT(*) FROM USERS WHERE (NAME = ?)", name) > 0)
            {
                Console.WriteLine("{0} {1}: exists", kind, name);
                return;
            }
            _Execute(connection, "INSERT INTO USERS (NAME, TYPE, PASSW, CTIME) VALUES (?, ?, ?, NOW())", name, type, passwHash);
            // The group format has no {2}, so the password argument is printed only for a user.
            Console.WriteLine(type == 0 ? "{0} {1}: created, password \"{2}\"" : "{0} {1}: created", kind, name, AdminPassword);
        }

        static void _Grant(OleDbConnection connection, string grantee, string group)
        {
            if (_Count(connection, "SELECT COUNT(*) FROM DBA_ROLE_PRIVS WHERE (GRANTEE = ?) AND (GRANTED_ROLE = ?)", grantee, group) > 0)
            {
                Console.WriteLine("{0} in group {1}: exists", grantee, group);
                return;
            }
            // Inserts one row pairing the grantee's and the group's USER_ID; if either name is
            // absent or the group row is not TYPE 1, the SELECT yields no row and nothing is
            // inserted.
            _Execute(connection, "INSERT INTO SYSAUTHS (GRANTEE_ID, PRIVILEGE_ID) SELECT GRANTEES.USER_ID, ROLES.USER_ID " +
                "FROM USERS GRANTEES, USERS ROLES WHERE (GRANTEES.NAME = ?) AND (ROLES.NAME = ?) AND (ROLES.TYPE = 1)", grantee, group);
            Console.WriteLine("{0} in group {1}: granted", grantee, group);
        }

        static void _AddTablespace(OleDbConnection connection, string name, string file)
        {
            // The check is by name only; a registered name with a different DATAFILE is left as it
            // is.
            if (_Count(connection, "SELECT COUNT(*) FROM TABLESPACES WHERE (NAME = ?)", name) > 0)
            {
                Console.WriteLine("Database {0}: registered", name);
                return;
            }
            _Execute(connection, "INSERT INTO TABLESPACES (NAME, DATAFILE) VALUES (?, ?)", name, file);
            Console.WriteLine("Database {0}: registered as {1}", name, file);
        }

        static void _GrantTablespace(OleDbConnection connection, string tablespace, string group)
        {
            // Counts SYSACL rows that link this tablespace and this group by name, whatever their
            // PERMISSION.
            if (_Count(connection, "SELECT COUNT(*) FROM (SYSACL INNER JOIN TABLESPACES ON SYSACL.TABLESPACE_ID = TABLESPACES.TABLESPACE_ID) " +
                "INNER JOIN USERS ON SYSACL.USER_ID = USERS.USER_ID WHERE (TABLESPACES.NAME = ?) AND (USERS.NAME = ?)", tablespace, group) > 0)
            {
                Console.WriteLine("Database {0} for {1}: granted before", tablespace, group);
                return;
            }
            // The first "?" is the PERMISSION value, so the arguments go true, group, tablespace,
            // in the order their marks appear.
            _Execute(connection, "INSERT INTO SYSACL (USER_ID, TABLESPACE_ID, PERMISSION) SELECT USERS.USER_ID, TABLESPACES.TABLESPACE_ID, ? " +
                "FROM USERS, TABLESPACES WHERE (USERS.NAME = ?) AND (TABLESPACES.NAME = ?)", true, group, tablespace);
            Console.WriteLine("Database {0} for {1}: granted", tablespace, group);
        }
    }
}
