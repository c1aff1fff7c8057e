/*
 * Drives the server-side security API end to end against a database freshly made by the setup
 * program. Each test calls TestDatabase.Setup first, signs in through HBConnection.Open, and works
 * through the user, group and tablespace collections created from that connection. Names may be
 * given in any case but come back upper-cased, so "ivan" is later found as "IVAN". Grants are
 * checked through the collections' queries and also by signing in as the granted user and seeing
 * which databases it may choose. The last test runs the component assembly under installutil and
 * reads the log the installer writes.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;
using PELRILOR.ServerSideComponents.Security;
using Xunit;

namespace PELRILOR.Tests
{
    // Sign-in, the security collections, the setup program and the installer.
    public class SecurityTests
    {
        /// <summary>
        /// Turns a non-generic collection into the strings its items print as, so assertions can
        /// compare names directly.
        /// </summary>
        static string[] Names(IEnumerable items)
        {
            return items.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        /// <summary>
        /// Opens a new connection as the given user; a wrong password makes Open throw HBException,
        /// which later assertions rely on.
        /// </summary>
        static HBConnection SignIn(string user, string password)
        {
            HBConnection connection = new HBConnection();
            connection.Open(user, password);
            return connection;
        }

        [Fact]
        public void SetupMakesAdminInRootWithAFirstDatabaseAndKeepsWhatExists()
        {
            string dataDir = TestDatabase.Setup();
            Assert.True(File.Exists(Path.Combine(dataDir, "hb_dbms.mdb")));
            using (HBConnection connection = SignIn("ADMIN", "admin"))
            {
                IHBGroupCollection groups = connection.CreateHBGroupCollection();
                Assert.Contains("ROOT", Names(groups.GroupsOfUser("ADMIN")));
                // A fresh setup gives ADMIN exactly one available database; Single fails the test
                // if there are none or several.
                string first = Assert.Single(connection.GetAvailableTablespace());
                connection.CreateHBUserCollection().AddUser("kept", "x");
                // Running the setup program again over the same data folder must succeed and leave
                // both the added user and ROOT's grant on the first database in place.
                Assert.Equal(0, TestDatabase.Run("HB.Ssc.Install.exe").ExitCode);
                Assert.Contains("KEPT", Names(connection.CreateHBUserCollection()));
                Assert.Contains("ROOT", Names(groups.GroupsOfTablespace(first)));
            }
        }

        [Fact]
        public void SignInChooseDatabaseChangePasswordAndClose()
        {
            TestDatabase.Setup();
            HBConnection connection = SignIn("ADMIN", "admin");
            // A second Open on a connection that is already open throws instead of signing in
            // again.
            Assert.Throws<HBException>(() => connection.Open("ADMIN", "admin"));
            connection.SetWorkTablespace(connection.GetAvailableTablespace()[0]);
            Assert.NotNull(connection.CreateCommand());
            Assert.Equal("HB 2.0", connection.ServerVersion);
            // ChangePassword checks the old password first, so only the right one, "admin",
            // changes it.
            Assert.Throws<HBException>(() => connection.ChangePassword("wrong", "new"));
            connection.ChangePassword("admin", "new");
            connection.CreateExpenses().Dispose();
            connection.Dispose();
            // After the change the old password is refused and only "new" signs in.
            Assert.Throws<HBException>(() => SignIn("ADMIN", "admin"));
            SignIn("ADMIN", "new").Close();
        }

        [Fact]
        public void UsersGroupsAndDatabasesAreManagedAndGrantsReachThroughGroupsOfGroups()
        {
            string dataDir = TestDatabase.Setup();
            using (HBConnection admin = SignIn("ADMIN", "admin"))
            {
                IHBUserCollection users = admin.CreateHBUserCollection();
                IHBGroupCollection groups = admin.CreateHBGroupCollection();
                IHBTablespaceCollection tablespaces = admin.CreateHBTablespaceCollection();
                users.AddUser("ivan", "1");
                groups.AddGroup("family");
                groups.AddGroup("all");
                groups.GrantGroup("FAMILY", "IVAN");
                // ALL contains FAMILY, which contains IVAN, so a grant to ALL reaches IVAN through
                // two levels of groups.
                groups.GrantGroup("ALL", "FAMILY");
                // The stored data file path is rewritten with forward slashes because under mono
                // on Unix a backslash is not a path separator; the copy gives SECOND a database
                // file of its own.
                File.Copy(tablespaces[admin.GetAvailableTablespace()[0]].DataFile.Replace('\\', '/'), Path.Combine(dataDir, "second.mdb"));
                tablespaces.AddTablespace("SECOND", Path.Combine(dataDir, "second.mdb"));
                tablespaces.GrantTablespaceToGroup("SECOND", "ALL");
                Assert.Equal(new[] { "IVAN" }, Names(users.UsersOfGroup("FAMILY")));
                Assert.Equal(new[] { "FAMILY" }, Names(groups.GroupsOfGroup("ALL")));
                Assert.Equal(new[] { "SECOND" }, Names(tablespaces.TablespaceOfGroup("ALL")));
                Assert.True(tablespaces.IsAllowedForGroup("SECOND", "ALL"));
                // IsAllowedForUser looks only at direct grants: IVAN reaches SECOND through ALL,
                // yet this stays false until the direct grant below.
                Assert.False(tablespaces.IsAllowedForUser("SECOND", "IVAN"));

                using (HBConnection ivan = SignIn("IVAN", "1"))
                {
                    // Signed in, IVAN sees SECOND, granted through the group chain, and nothing
                    // else.
                    Assert.Equal(new[] { "SECOND" }, ivan.GetAvailableTablespace().ToArray());
                    ivan.SetWorkTablespace("SECOND");
                    // Choosing a database the user holds no grant for throws.
                    Assert.Throws<HBException>(() => ivan.SetWorkTablespace(admin.GetAvailableTablespace()[0]));
                    // IVAN, who is not in ROOT, is refused the user collection.
                    Assert.Throws<HBException>(() => ivan.CreateHBUserCollection());
                }

                tablespaces.GrantTablespaceToUser("SECOND", "IVAN");
                Assert.True(tablespaces.IsAllowedForUser("SECOND", "IVAN"));
                Assert.Equal(new[] { "SECOND" }, Names(tablespaces.TablespaceOfUser("IVAN")));
                Assert.Contains("IVAN", Names(users.UsersOfTablespace("SECOND")));
                tablespaces.RevokeTablespaceFromUser("SECOND", "IVAN");
                tablespaces.RevokeTablespaceFromGroup("SECOND", "ALL");
                Assert.False(tablespaces.IsAllowedForGroup("SECOND", "ALL"));
                // Once FAMILY no longer holds IVAN, IVAN belongs to no group at all.
                groups.RevokeGroup("FAMILY", "IVAN");
                Assert.Empty(Names(groups.GroupsOfUser("IVAN")));

                users.ChangePassw("IVAN", "2");
                SignIn("IVAN", "2").Close();
                // The built-in ADMIN user and ROOT group cannot be removed.
                Assert.Throws<HBException>(() => users.RemoveUser("ADMIN"));
                Assert.Throws<HBException>(() => groups.RemoveGroup("ROOT"));
                users.RemoveUser("IVAN");
                groups.RemoveGroup("FAMILY");
                tablespaces.RemoveTablespace("SECOND");
                // Looking up a removed user by name throws rather than returning null.
                Assert.Throws<HBException>(() => users["IVAN"]);
                Assert.DoesNotContain("FAMILY", Names(groups));
                Assert.DoesNotContain("SECOND", Names(tablespaces));
            }
        }

        [Fact]
        public void InstallerRefusesThisPlatformAndLogsIt()
        {
            // On Unix "C:\..." is not rooted and backslashes are ordinary characters, so
            // Path.Combine yields a file in the build folder whose name is that whole string.
            string log = Path.Combine(TestDatabase.BuildDir, @"C:\HB 2.0 install.log");
            File.Delete(log);
            // installutil loads the component assembly and runs its installer, which must refuse
            // the platform and write that refusal to the log.
            TestDatabase.Run("/usr/lib/mono/4.5/installutil.exe", "PELRILOR.ServerSideComponents.dll");
            Assert.Contains("Данная платформа не поддерживается!", File.ReadAllText(log));
        }
    }
}
