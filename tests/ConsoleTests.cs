/*
 * Drives the management snap-in through the console window as a user would, and checks the results
 * against the server through a separate admin connection. Every dialog the console opens is modal
 * and blocks the test until it closes, so each test queues the answers first and then performs the
 * action. An Application.Idle handler answers them: it runs the head of the queue, which succeeds
 * only once a visible modal form of the expected type is up. The answers are used strictly in the
 * order they were queued, so they must be queued in the order the dialogs appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using PELRILOR.Management;
using PELRILOR.Management.Controls;
using PELRILOR.Management.Forms;
using PELRILOR.ServerSideComponents.Connection;
using PELRILOR.ServerSideComponents.Security;
using Xunit;

namespace PELRILOR.Tests
{
    // The snap-in in the console stand-in, driven as a user drives it: the dialogs it shows are
    // answered while they are up, the actions are the buttons of the actions pane.
    public class ConsoleTests : IDisposable
    {
        /// <summary>
        /// The console window, shown in the constructor and closed in Dispose; its tree, list and
        /// actions pane are what the helpers read and click.
        /// </summary>
        readonly ConsoleWindow window = new ConsoleWindow();
        /// <summary>
        /// Pending dialog answers; each returns true once it has found its dialog and answered it,
        /// and only then is it dequeued.
        /// </summary>
        readonly Queue<Func<bool>> answers = new Queue<Func<bool>>();
        /// <summary>
        /// A connection opened as ADMIN outside the console, used to set up data and to check what
        /// the snap-in sent.
        /// </summary>
        readonly HBConnection admin;
        /// <summary>
        /// The first tablespace the fresh test database offers; several tests expect it to be the
        /// only one listed at the start.
        /// </summary>
        readonly string database;
        /// <summary>
        /// The directory returned by TestDatabase.Setup, where new data files are created.
        /// </summary>
        readonly string dataDir;

        public ConsoleTests()
        {
            // Setup comes first so that both the admin connection and the snap-in see the same
            // fresh database.
            dataDir = TestDatabase.Setup();
            admin = new HBConnection();
            admin.Open("ADMIN", "admin");
            database = admin.GetAvailableTablespace()[0];
            // Hooked before the window is shown so that no dialog can come up unanswered.
            Application.Idle += AnswerShownDialog;
            window.Show();
        }

        public void Dispose()
        {
            // Undone in the reverse order of the constructor: the window first, then the idle
            // hook, then the connection.
            window.Close();
            Application.Idle -= AnswerShownDialog;
            admin.Dispose();
        }

        // Signing in as ADMIN adds the snap-in with its three nodes.
        [Fact]
        public void SignInAddsTheSnapInAndItsNodes()
        {
            // SignIn returns whatever AddSnapIn returns, so the snap-in's type is checked here.
            Assert.IsType<HBSnapIn>(SignIn("ADMIN", "admin"));
            // The three scope nodes sit under the first root node in this order, which is the
            // order Open searches.
            Assert.Equal(new[] { "Базы данных", "Пользователи", "Группы" }, window.Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void CancelledOrFailedSignInAddsNothing()
        {
            // Cancelling the login makes AddSnapIn return null.
            Answer<Login>(login => Click(login, "cancelButton"));
            Assert.Null(window.AddSnapIn(typeof(HBSnapIn).Assembly));

            string message = null;
            // The error handler is queued after the login answer, so it answers the message box
            // that the wrong password brings up.
            Assert.Null(SignIn("ADMIN", "wrong", box => { message = MessageText(box); box.DialogResult = DialogResult.OK; }));
            Assert.Equal("Неверное имя пользователя или пароль!", message);
            // A failed sign-in leaves the tree with no root node at all.
            Assert.Empty(window.Tree.Nodes);

            // A snap-in whose sign-in failed has no connection and asks again when one is wanted.
            HBSnapIn snapIn = new HBSnapIn();
            // These three answers are all queued before the first read of Connection. That read
            // uses the wrong login and its message box and yields null. The second read then uses
            // the correct login.
            AnswerLogin("ADMIN", "wrong");
            Answer<Form>(box => box.DialogResult = DialogResult.OK);
            AnswerLogin("ADMIN", "admin");
            Assert.Null(snapIn.Connection);
            Assert.Contains(database, snapIn.Connection.GetAvailableTablespace());
        }

        // The databases node lists the databases with their files.
        [Fact]
        public void DatabasesAreListedWithTheirDataFiles()
        {
            SignIn("ADMIN", "admin");
            Open("Базы данных");
            // Single also asserts that the fresh database is the only one listed.
            ListViewItem item = window.List.Items.Cast<ListViewItem>().Single();
            Assert.Equal(database, item.Text);
            using (IHBTablespaceCollection tablespaces = admin.CreateHBTablespaceCollection())
            {
                // The second column must match the data file the server reports for that
                // tablespace.
                Assert.Equal(tablespaces[database].DataFile, item.SubItems[1].Text);
            }
        }

        // A new data file is made as an empty user database, an existing one is registered as it is.
        [Fact]
        public void CreateAddsTheDatabaseAndDeleteAfterYesRemovesIt()
        {
            SignIn("ADMIN", "admin");
            Open("Базы данных");
            foreach (string name in new[] { "Дача", "Дом" })
            {
                Answer<CreateTablespace>(dialog =>
                {
                    Type(dialog, "nameTextBox", name);
                    // Both names point at the same file. For the first name it is new and is
                    // created empty; for the second it already exists and is registered as it is.
                    Type(dialog, "dataFileTextBox", System.IO.Path.Combine(dataDir, "dacha.mdb"));
                    Click(dialog, "okButton");
                });
                Do("Новая база данных");
                Assert.Contains(name, Listed);
                // A new tablespace is not granted to anyone, so ADMIN needs this grant before
                // SetWorkTablespace can open it.
                Tablespaces().GrantTablespaceToUser(name, "ADMIN");
                using (HBConnection connection = new HBConnection())
                {
                    connection.Open("ADMIN", "admin");
                    connection.SetWorkTablespace(name);
                    if (name == "Дача")
                    {
                        // The expense type is added only through the first database. Because the
                        // second shares its file, it already holds that one type, so the Single
                        // below passes on both rounds.
                        connection.CreateExpenses().AddExpensesType("Еда");
                    }
                    Assert.Single(connection.CreateExpenses().ExpensesTypes.Cast<object>());
                }
            }

            Select("Дача");
            // Answers the delete confirmation with Yes, which is what removes the row.
            Answer<Form>(box => box.DialogResult = DialogResult.Yes);
            Do("Удалить");
            Assert.DoesNotContain("Дача", Listed);
        }

        [Fact]
        public void DeleteAnsweredNoKeepsTheDatabase()
        {
            SignIn("ADMIN", "admin");
            Open("Базы данных");
            Select(database);
            // With No the confirmation closes and the database must stay listed.
            Answer<Form>(box => box.DialogResult = DialogResult.No);
            Do("Удалить");
            Assert.Contains(database, Listed);
        }

        // Database properties: grants and revokes go to the server on Apply and on OK; each Apply sends
        // what changed since the one before.
        [Fact]
        public void DatabasePropertiesGrantAndRevokeOnApplyAndOK()
        {
            // These users, the group and the group's grant are made through the admin connection
            // before sign-in, so the property sheet opens with them already in place.
            Users().AddUser("IVAN", "1");
            Users().AddUser("MARIA", "1");
            Groups().AddGroup("FAMILY");
            Tablespaces().GrantTablespaceToGroup(database, "FAMILY");
            SignIn("ADMIN", "admin");
            Open("Базы данных");

            // The sheet stays open across several Apply clicks, so each Apply must send only what
            // changed since the one before.
            Form sheet = Properties(database);
            AddItems(Page(sheet, "Пользователи"), "IVAN");
            Click(sheet, "Применить");
            Assert.True(Tablespaces().IsAllowedForUser(database, "IVAN"));
            // IVAN was already sent by the first Apply, so removing him now must produce a revoke.
            // MARIA, added in the same round, must produce a grant.
            RemoveItem(Page(sheet, "Пользователи"), "IVAN");
            AddItems(Page(sheet, "Пользователи"), "MARIA");
            Click(sheet, "Применить");
            Assert.False(Tablespaces().IsAllowedForUser(database, "IVAN"));
            Assert.True(Tablespaces().IsAllowedForUser(database, "MARIA"));

            // FAMILY came from the setup grant, so removing it and pressing OK must revoke it, and
            // OK must also close the sheet.
            RemoveItem(Page(sheet, "Группы"), "FAMILY");
            Click(sheet, "OK");
            Assert.False(Tablespaces().IsAllowedForGroup(database, "FAMILY"));
            Assert.False(sheet.Visible);
        }

        [Fact]
        public void ChangesUndoneBeforeApplySendNothing()
        {
            Users().AddUser("IVAN", "1");
            SignIn("ADMIN", "admin");
            Open("Базы данных");
            Form sheet = Properties(database);
            SecurityPageControl users = Page(sheet, "Пользователи");
            // Adding and then removing the same name before Apply cancels out, so Apply has
            // nothing to send.
            AddItems(users, "IVAN");
            RemoveItem(users, "IVAN");
            Click(sheet, "Применить");
            Assert.False(Tablespaces().IsAllowedForUser(database, "IVAN"));
        }

        [Fact]
        public void AUserNotInRootIsRefused()
        {
            Users().AddUser("IVAN", "1");
            // Sign-in succeeds for IVAN. The refusal comes only when the databases node is opened,
            // so the message box answer is queued before Open.
            SignIn("IVAN", "1");
            string message = null;
            Answer<Form>(box => { message = MessageText(box); box.DialogResult = DialogResult.OK; });
            Open("Базы данных");
            Assert.Equal("Недостаточно полномочий, необходимы полномочия группы \"ROOT\"", message);
            Assert.Empty(Listed);
        }

        // Users: list, create, grant a database, delete after Yes.
        [Fact]
        public void UsersAreListedCreatedGrantedAndDeleted()
        {
            SignIn("ADMIN", "admin");
            Open("Пользователи");
            Assert.Contains("ADMIN", Listed);
            Answer<Login>(dialog =>
            {
                // Typed in lower case, and the list below shows IVAN. Names are stored
                // upper-cased.
                Type(dialog, "userTextBox", "ivan");
                Type(dialog, "passwordTextBox", "1");
                Click(dialog, "okButton");
            });
            Do("Новый пользователь");
            Assert.Contains("IVAN", Listed);

            Form sheet = Properties("IVAN");
            // The user's sheet grants from the other side: adding the database on the user's
            // databases page must allow that user on it.
            AddItems(Page(sheet, "Базы данных"), database);
            Click(sheet, "OK");
            Assert.True(Tablespaces().IsAllowedForUser(database, "IVAN"));

            Select("IVAN");
            Answer<Form>(box => box.DialogResult = DialogResult.Yes);
            Do("Удалить");
            Assert.DoesNotContain("IVAN", Listed);
        }

        // Groups: list, create, members, grant a database, delete after Yes.
        [Fact]
        public void GroupsAreListedCreatedGivenMembersAndDatabasesAndDeleted()
        {
            Users().AddUser("IVAN", "1");
            SignIn("ADMIN", "admin");
            Open("Группы");
            // ROOT exists in a fresh database; it is the group the refusal test demands.
            Assert.Contains("ROOT", Listed);
            Answer<CreateGroup>(dialog =>
            {
                // Typed in lower case, and listed as FAMILY.
                Type(dialog, "nameTextBox", "family");
                Click(dialog, "okButton");
            });
            Do("Новая группа");
            Assert.Contains("FAMILY", Listed);

            Form sheet = Properties("FAMILY");
            AddItems(Page(sheet, "Пользователи"), "IVAN");
            AddItems(Page(sheet, "Базы данных"), database);
            // One Apply sends both pages: the membership and the database grant.
            Click(sheet, "Применить");
            Assert.Contains("IVAN", Users().UsersOfGroup("FAMILY").Cast<HBUser>().Select(u => u.Name));
            Assert.True(Tablespaces().IsAllowedForGroup(database, "FAMILY"));

            // Removing from both pages and pressing OK must undo both changes on the server.
            RemoveItem(Page(sheet, "Пользователи"), "IVAN");
            RemoveItem(Page(sheet, "Базы данных"), database);
            Click(sheet, "OK");
            Assert.Empty(Users().UsersOfGroup("FAMILY").Cast<HBUser>());
            Assert.False(Tablespaces().IsAllowedForGroup(database, "FAMILY"));

            Select("FAMILY");
            Answer<Form>(box => box.DialogResult = DialogResult.Yes);
            Do("Удалить");
            Assert.DoesNotContain("FAMILY", Listed);
        }

        [Fact]
        public void ANameInTheListIsNotOfferedAgainAndAMemberAddedThenRemovedIsNotSent()
        {
            Users().AddUser("IVAN", "1");
            SignIn("ADMIN", "admin");
            Open("Группы");
            Form sheet = Properties("ROOT");
            SecurityPageControl members = Page(sheet, "Пользователи");
            // In a fresh database ADMIN is ROOT's only member.
            Assert.Equal(new[] { "ADMIN" }, members.Items);
            AddItems(members, "IVAN");

            string[] offered = null;
            // The offer list is only inspected and then cancelled; cancelling must leave the
            // page's items as they were.
            Answer<SecurityObjectList>(list => { offered = Offered(list); Click(list, "cancelButton"); });
            Click(members, "addButton");
            // IVAN has only been added on the page and not yet applied, yet he is already left out
            // of the offer. The offer is built from the page's list, not from the server.
            Assert.DoesNotContain("IVAN", offered);
            Assert.DoesNotContain("ADMIN", offered);
            Assert.Equal(new[] { "ADMIN", "IVAN" }, members.Items);

            // IVAN was never applied, so removing him before OK must not send a revoke for a
            // member who never existed.
            RemoveItem(members, "IVAN");
            Click(sheet, "OK");
            Assert.DoesNotContain("IVAN", Users().UsersOfGroup("ROOT").Cast<HBUser>().Select(u => u.Name));
        }

        /// <summary>
        /// Each call creates a new collection from the admin connection, so every assert reads the
        /// state at the moment it runs.
        /// </summary>
        IHBUserCollection Users() => admin.CreateHBUserCollection();
        IHBGroupCollection Groups() => admin.CreateHBGroupCollection();
        IHBTablespaceCollection Tablespaces() => admin.CreateHBTablespaceCollection();

        // The console adds the snap-in; its sign-in dialog is answered with the name and password
        // (and the message box that may follow, by error).
        SnapIn SignIn(string user, string password, Action<Form> error = null)
        {
            // Queued before AddSnapIn, because AddSnapIn blocks inside the modal login until the
            // idle handler answers it.
            AnswerLogin(user, password);
            if (error != null)
            {
                Answer(error);
            }
            // Returns null when the sign-in is cancelled or fails; the tests assert on this.
            return window.AddSnapIn(typeof(HBSnapIn).Assembly);
        }

        void AnswerLogin(string user, string password) => Answer<Login>(login =>
        {
            Type(login, "userTextBox", user);
            Type(login, "passwordTextBox", password);
            Click(login, "okButton");
        });

        /// <summary>
        /// Selecting the scope node is what fills window.List. Single throws if the text is missing
        /// or appears twice.
        /// </summary>
        void Open(string scopeNode) => window.Tree.SelectedNode = window.Tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == scopeNode);

        /// <summary>
        /// Selecting a list item is what adds the selection's actions to the actions pane.
        /// </summary>
        void Select(string name) => window.List.Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;

        // The last button of that name: the selection's actions come after the node's.
        void Do(string action) => window.Actions.Controls.OfType<Button>().Last(b => b.Text == action).PerformClick();

        /// <summary>
        /// Item texts in their current order, reread on every use.
        /// </summary>
        string[] Listed => window.List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        /// <summary>
        /// Selects the row and runs its Properties action. The sheet it opens is not modal, so the
        /// call returns with the sheet open.
        /// </summary>
        Form Properties(string name)
        {
            Select(name);
            Do("Свойства");
            // The last open property sheet is taken as the one just opened.
            return Application.OpenForms.OfType<PropertySheetWindow>().Last();
        }

        // The tab of that title, brought to the front.
        static SecurityPageControl Page(Form sheet, string title)
        {
            // The tab is brought to the front first, and only then is its security page looked up.
            TabControl tabs = sheet.Controls.OfType<TabControl>().Single();
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(t => t.Text == title);
            return tabs.SelectedTab.Controls.OfType<SecurityPageControl>().Single();
        }

        // Add, the names checked in the list offered, OK.
        void AddItems(SecurityPageControl page, params string[] names)
        {
            // Every offered item is set: the given names are checked and all others are unchecked.
            // A name that is not offered is simply not added.
            Answer<SecurityObjectList>(list =>
            {
                foreach (ListViewItem item in ListView(list).Items)
                {
                    item.Checked = names.Contains(item.Text);
                }
                Click(list, "okButton");
            });
            // The answer is queued before the click, because the add button opens the list as a
            // modal dialog.
            Click(page, "addButton");
        }

        static void RemoveItem(SecurityPageControl page, string name)
        {
            // Only the named item is selected before remove is clicked.
            ListView(page).Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
            Click(page, "removeButton");
        }

        static string[] Offered(SecurityObjectList list) => ListView(list).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        /// <summary>
        /// Searches the whole control tree for the one control named listView1; Single throws on
        /// none or several.
        /// </summary>
        static ListView ListView(Control control) => (ListView)control.Controls.Find("listView1", true).Single();

        /// <summary>
        /// Looks up the text box by name anywhere under the form and sets its text directly.
        /// </summary>
        static void Type(Control form, string textBox, string text) => form.Controls.Find(textBox, true).Single().Text = text;

        // A button by its name, or by its text where it has no name.
        static void Click(Control form, string button) =>
            form.Controls.Find(button, true).Concat(form.Controls.OfType<Button>().Where(b => b.Text == button)).OfType<Button>().First().PerformClick();

        // Mono's message box draws its text; it keeps it in this field.
        static string MessageText(Form box) =>
            (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);

        // Answers the next modal dialog of type T once it is up; the answers are taken in order.
        void Answer<T>(Action<T> answer) where T : Form
        {
            // The closure only looks for its dialog when the idle handler calls it. Queuing it
            // does nothing by itself.
            answers.Enqueue(() =>
            {
                // The last visible modal form of type T is taken as the topmost one. A form that
                // is not yet shown, or is hidden, does not count.
                T form = Application.OpenForms.OfType<T>().LastOrDefault(f => f.Modal && f.Visible);
                if (form != null)
                {
                    answer(form);
                }
                // False keeps this answer at the head of the queue, so it is tried again on the
                // next idle.
                return form != null;
            });
        }

        /// <summary>
        /// Application.Idle also fires while a modal dialog runs its own message loop, so this
        /// answers dialogs even while the test is blocked inside ShowDialog.
        /// </summary>
        void AnswerShownDialog(object sender, EventArgs e)
        {
            // Only the head of the queue is tried. A later answer cannot fire while an earlier one
            // is still waiting for its dialog.
            if (answers.Count > 0 && answers.Peek()())
            {
                answers.Dequeue();
            }
        }
    }
}
