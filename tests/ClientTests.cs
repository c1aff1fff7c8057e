/*
 * Drives the desktop client end to end from xUnit tests. Each test rebuilds the database, runs its
 * body on a dedicated STA thread through OnUiThread, and opens the main window through Start.
 * Start queues the Login and SelectTablespace answers before the window's constructor asks for
 * them. A Dialogs instance polls the open forms on a Windows Forms timer and answers each modal
 * dialog with the next queued handler for its type, so handlers must be registered with On before
 * the click or constructor that shows the dialog. Other opens a second server connection that
 * seeds or checks data outside the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELRILOR.Client.Common;
using PELRILOR.Client.Controls;
using PELRILOR.Client.Forms;
using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;
using Xunit;

namespace PELRILOR.Tests
{
    // The client as its start joins it: MainWindow signs in through
    // Login and SelectTablespace, builds its sections and is worked through its menus and buttons,
    // under Xvfb, on a database made by the setup program. The modal dialogs are answered by a
    // timer on the window's thread, as a user would answer them.
    public class ClientTests
    {
        // Runs the body on a thread of its own (STA, as Program.Main), where all its forms live.
        static void OnUiThread(Action body)
        {
            // The closure assigns this on the worker thread, and it is read only after Join, so an
            // exception from the body reaches the xUnit thread.
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                // Catching here keeps a failed assertion from becoming an unhandled thread
                // exception that would end the process; it is rethrown after Join instead.
                try { body(); }
                catch (Exception exc) { error = exc; }
            });
            // This must be set before Start, because Windows Forms dialogs expect a
            // single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A dialog that no handler answers would block ShowDialog forever, so after two
            // minutes the test fails instead of hanging; the thread itself is left running.
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "the window's thread did not finish");
            // Wrapping the exception keeps the original, with its stack trace, as InnerException
            // while the new one is thrown on the test thread.
            if (error != null) throw new Exception(error.Message, error);
        }

        // Answers the dialogs that the program shows: each one with the next handler given for
        // its type; message boxes are closed with OK and their text kept in Messages.
        sealed class Dialogs : IDisposable
        {
            /// <summary>
            /// A Windows Forms timer ticks on the thread whose message loop runs it. A modal dialog
            /// pumps that loop, so ticks keep arriving while ShowDialog waits; every 50 ms the open
            /// forms are checked.
            /// </summary>
            readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };
            /// <summary>
            /// This is a list rather than a dictionary, so several handlers for one type are used
            /// in the order they were added, one per dialog shown. For example, two On&lt;Login&gt;
            /// calls answer the first and the second Login.
            /// </summary>
            readonly List<KeyValuePair<Type, Action<Form>>> _handlers = new List<KeyValuePair<Type, Action<Form>>>();
            /// <summary>
            /// A handled form may stay open for more ticks. Without this set, the next handler for
            /// its type, or a second Messages entry, would be spent on the same form.
            /// </summary>
            readonly HashSet<Form> _seen = new HashSet<Form>();
            /// <summary>
            /// Holds the text of every message box in the order shown; the tests assert that it is
            /// empty or compare it whole.
            /// </summary>
            public readonly List<string> Messages = new List<string>();

            /// <summary>
            /// The timer starts here, so a Dialogs must be created on the UI thread before the
            /// first dialog is shown.
            /// </summary>
            public Dialogs()
            {
                _timer.Tick += delegate { Answer(); };
                _timer.Start();
            }

            public void On<T>(Action<T> handler) where T : Form
            {
                // Wraps the typed handler so it fits a list of Action<Form>; the cast is valid
                // because entries are chosen only by exact type.
                _handlers.Add(new KeyValuePair<Type, Action<Form>>(typeof(T), f => handler((T)f)));
            }

            void Answer()
            {
                // The collection is copied first, because a handler can close forms or open new
                // ones, which would change OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Skips forms not yet visible or being closed, forms already answered and the
                    // main window, which is never a dialog.
                    if (!form.Visible || _seen.Contains(form) || form is MainWindow) continue;
                    // The match is on the exact type, so a subclass of T does not get T's handler.
                    int i = _handlers.FindIndex(h => h.Key == form.GetType());
                    if (i >= 0)
                    {
                        _seen.Add(form);
                        Action<Form> handler = _handlers[i].Value;
                        // The entry is removed before the handler runs. If the handler's click
                        // shows another dialog of the same type, ticks during that nested loop
                        // then take the next handler, not this one.
                        _handlers.RemoveAt(i);
                        handler(form);
                    }
                    else if (form.GetType().Name.Contains("MessageBox"))
                    {
                        _seen.Add(form);
                        // Reflection reads a private field named msgbox_text when the form's type
                        // has one; otherwise the form's title is recorded.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        Messages.Add(text != null ? (string)text.GetValue(form) : form.Text);
                        // Setting DialogResult on a modal form closes it, and the show call
                        // returns OK.
                        form.DialogResult = DialogResult.OK;
                    }
                }
            }

            public void Dispose()
            {
                // Stops the answers; queued handlers that were never used are dropped without
                // error.
                _timer.Dispose();
            }
        }

        static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches every descendant. Single throws when the name is missing or found twice, so
            // a renamed control fails the test at the lookup.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Looks at the top-level items and one level of drop-down items only, so deeper submenus
        /// are not reached; an unknown name throws ArgumentException carrying that name.
        /// </summary>
        static ToolStripItem Item(ToolStrip strip, string name)
        {
            foreach (ToolStripItem item in strip.Items)
            {
                if (item.Name == name) return item;
                ToolStripDropDownItem dropDown = item as ToolStripDropDownItem;
                if (dropDown != null)
                {
                    foreach (ToolStripItem sub in dropDown.DropDownItems)
                        if (sub.Name == name) return sub;
                }
            }
            throw new ArgumentException(name);
        }

        static ToolStripItem MenuItem(MainWindow window, string name)
        {
            return Item(Find<MenuStrip>(window, "menuStrip1"), name);
        }

        static ToolStripButton Section(MainWindow window, string name)
        {
            // The cast requires the found item to be a button; any other item type fails with
            // InvalidCastException.
            return (ToolStripButton)Item(Find<ToolStrip>(window, "toolStrip1"), name);
        }

        static HbControl Shown(MainWindow window)
        {
            // The panel must hold exactly one control, the current section view; Single fails if a
            // switch left two views or none.
            return (HbControl)Find<Panel>(window, "_control_panel").Controls.Cast<Control>().Single();
        }

        static string Balances(MainWindow window)
        {
            return Find<StatusStrip>(window, "statusStrip1").Items["currencyRemainderStatusLabel"].Text;
        }

        /// <summary>
        /// Queues both answers of a sign-in. Login gets the user and password and OK, then
        /// SelectTablespace accepts whatever entry it preselects.
        /// </summary>
        static void AnswerSignIn(Dialogs dialogs, string user, string password)
        {
            dialogs.On<Login>(login =>
            {
                Find<TextBox>(login, "userTextBox").Text = user;
                Find<TextBox>(login, "passwordTextBox").Text = password;
                Find<Button>(login, "okButton").PerformClick();
            });
            dialogs.On<SelectTablespace>(select => Find<Button>(select, "okButton").PerformClick());
        }

        // The program's start: sign-in, the database, then the window shown.
        static MainWindow Start(Dialogs dialogs, string user = "ADMIN", string password = "admin")
        {
            // The answers must be queued before the constructor runs, since the constructor shows
            // the modal sign-in dialogs.
            AnswerSignIn(dialogs, user, password);
            MainWindow window = new MainWindow();
            window.Show();
            // Processes pending messages, so layout and the first section are in place before the
            // caller asserts.
            Application.DoEvents();
            return window;
        }

        // A second connection to the database that the client uses, as another user's program.
        static HBConnection Other()
        {
            // The fixed credentials match the database Setup creates; the caller owns the
            // connection and must dispose it.
            HBConnection connection = new HBConnection();
            connection.Open("ADMIN", "admin");
            // The first tablespace in the server's list is used, as the client's preselection is
            // expected to be.
            connection.SetWorkTablespace(connection.GetAvailableTablespace()[0]);
            return connection;
        }

        [Fact]
        public void SignInChoosesTheDatabaseAndShowsTheMainWindow()
        {
            // The database is rebuilt for every test, so operations and password changes from one
            // test do not reach the next.
            TestDatabase.Setup();
            OnUiThread(() =>
            {
                using (Dialogs dialogs = new Dialogs())
                {
                    MainWindow window = Start(dialogs);
                    Assert.True(window.Visible);
                    Assert.Equal("HB 2.0 - VELVAVEL SOFTWARE", window.Text);
                    // The database is chosen: the first section reads its listing without error.
                    Assert.IsType<OperationsControl>(Shown(window));
                    // No message box appeared, so sign-in and the first listing raised no error.
                    Assert.Empty(dialogs.Messages);
                    window.Close();
                }
            });
        }

        [Fact]
        public void EachSectionButtonShowsItsViewAndJoinsItsToolbar()
        {
            TestDatabase.Setup();
            using (HBConnection other = Other())
            using (IHBLiabilities liabilities = other.CreateLiabilities())
            {
                // Seeds a debt, so the liabilities section reads a nonempty listing when its
                // refresh is clicked.
                liabilities.AddContractor(LiabilityOperation.Debt, "Иван");
                liabilities.Add(LiabilityOperation.Debt, DateTime.Today, "Иван", 300, "Рубль");
            }
            OnUiThread(() =>
            {
                using (Dialogs dialogs = new Dialogs())
                {
                    MainWindow window = Start(dialogs);
                    ToolStripPanel panel = Find<ToolStripPanel>(window, "toolStripPanel1");
                    // The order matters later: views[0] is the expenses view and views[5] the
                    // reports view, which is the last one shown.
                    string[] buttons = { "toolStripButton_expenses", "toolStripButton_profits", "currentyToolStripButton", "toolStripButton_deposits", "liabilityToolStripButton", "toolStripButton_reports" };
                    List<HbControl> views = new List<HbControl>();
                    foreach (string name in buttons)
                    {
                        ToolStripButton button = Section(window, name);
                        button.PerformClick();
                        Application.DoEvents();
                        HbControl view = Shown(window);
                        // Each button's Tag holds its own view, and clicking the button shows that
                        // exact instance.
                        Assert.Same(button.Tag, view);
                        Assert.True(button.Checked);
                        Assert.Contains(view.Toolbar, panel.Controls.Cast<Control>());
                        // The toolbar lies within the panel, above the view.
                        Assert.True(panel.Top + view.Toolbar.Bottom <= view.Parent.Top, name);
                        // Refresh reads the data again, and any error it reports as a message box
                        // is caught by the Empty check after the loop.
                        view.Toolbar.Items["_refresh_button"].PerformClick();
                        if (view is OperationsControl)
                        {
                            // A column whose header equals its data property name was never given
                            // a caption, so every column of an operations grid must have one.
                            Assert.DoesNotContain(((OperationsControl)view).Grid.Columns.Cast<DataGridViewColumn>(), c => c.HeaderText == c.DataPropertyName);
                        }
                        views.Add(view);
                    }
                    // Six distinct instances prove that no two buttons share a view.
                    Assert.Equal(6, views.Distinct().Count());
                    Assert.Empty(dialogs.Messages);

                    // Next wraps from the last section to the first, previous back to the last.
                    ((ToolStripMenuItem)MenuItem(window, "nextWiToolStripMenuItem")).PerformClick();
                    // The loop ended on reports, so next wraps around to views[0].
                    Assert.Same(views[0], Shown(window));
                    ((ToolStripMenuItem)MenuItem(window, "prevWindowToolStripMenuItem")).PerformClick();
                    Assert.Same(views[5], Shown(window));
                    // On this later visit the reports toolbar, which no menu merge follows, is still in sight.
                    Assert.True(panel.Top + views[5].Toolbar.Bottom <= views[5].Parent.Top);

                    // Exit closes the window.
                    ((ToolStripMenuItem)MenuItem(window, "exitToolStripMenuItem")).PerformClick();
                    Application.DoEvents();
                    // Closing a shown modeless form disposes it, so IsDisposed proves the exit
                    // item closed the window.
                    Assert.True(window.IsDisposed);
                }
            });
        }

        [Fact]
        public void TheStatusStripShowsTheBalancesAfterOperations()
        {
            TestDatabase.Setup();
            OnUiThread(() =>
            {
                using (Dialogs dialogs = new Dialogs())
                {
                    MainWindow window = Start(dialogs);
                    // With no operations yet, the label holds only its prefix.
                    Assert.Equal("Остаток: ", Balances(window));

                    using (HBConnection other = Other())
                    using (IHBCurrency currency = other.CreateCurrency())
                    {
                        currency.AddCurrencyName("USD");
                        // Buying 100 USD for 9000 gives the balances asserted below: USD 100 and
                        // Рубль -9000.
                        currency.Buy(DateTime.Today, "USD", 9000, 100);
                    }
                    // The currency section's refresh reads the listing and the balances again.
                    Section(window, "currentyToolStripButton").PerformClick();
                    // The currency view is read without a refresh click, so only the key press
                    // below reloads it.
                    OperationsControl view = (OperationsControl)Shown(window);
                    // F5, as the window receives it from the focused grid.
                    Message key = Message.Create(view.Grid.Handle, 0x100, (IntPtr)Keys.F5, IntPtr.Zero);
                    Assert.True(view.Grid.PreProcessMessage(ref key));

                    string balances = Balances(window);
                    // One "sum currency;" a currency, in the order of the server's list (by name).
                    Assert.Equal(string.Format("Остаток: {0:N2} USD;   {1:N2} Рубль;   ", 100.0, -9000.0), balances);
                    // The new currency also appears in the grid's currency_name column, so the
                    // listing was read again together with the balances.
                    Assert.Contains("USD", view.Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["currency_name"].Value));
                    window.Close();
                }
            });
        }

        [Fact]
        public void ChangePasswordThenSignInWithTheNewOne()
        {
            TestDatabase.Setup();
            OnUiThread(() =>
            {
                using (Dialogs dialogs = new Dialogs())
                {
                    MainWindow window = Start(dialogs);
                    // Queued before the menu click, because the click shows ChangePassw modally.
                    dialogs.On<ChangePassw>(dlg =>
                    {
                        Find<TextBox>(dlg, "passwTextBox").Text = "admin";
                        Find<TextBox>(dlg, "newPasswTextBox").Text = "s3cret";
                        Find<TextBox>(dlg, "confirmTextBox").Text = "s3cret";
                        Find<Button>(dlg, "okButton").PerformClick();
                    });
                    ((ToolStripMenuItem)MenuItem(window, "changePasswordToolStripMenuItem")).PerformClick();
                    // Switching sections after the change shows that the client keeps working on
                    // its open connection.
                    Section(window, "toolStripButton_profits").PerformClick();
                    Assert.IsType<OperationsControl>(Shown(window));
                    // The confirmation is the only message box; an error would have added a second
                    // entry.
                    Assert.Equal(new[] { "Пароль изменен" }, dialogs.Messages);
                    window.Close();

                    // The same Dialogs gets new Login and SelectTablespace answers. If the new
                    // password were refused, the constructor would throw.
                    MainWindow again = Start(dialogs, "ADMIN", "s3cret");
                    Assert.True(again.Visible);
                    again.Close();
                }
            });
        }

        [Fact]
        public void OptionsEditAndSaveTheSettings()
        {
            TestDatabase.Setup();
            // Settings.Default is shared by the whole process, so the value is kept here and
            // restored in finally, even when an assertion fails.
            var settings = PELRILOR.Client.Properties.Settings.Default;
            string kept = settings.ShowCurrencies;
            try
            {
                OnUiThread(() =>
                {
                    using (Dialogs dialogs = new Dialogs())
                    {
                        MainWindow window = Start(dialogs);
                        dialogs.On<Options>(dlg =>
                        {
                            Assert.Equal(settings.ShowCurrencies, Find<TextBox>(dlg, "currenciesTextBox").Text);
                            // Mixes commas, spaces and lower case; after OK the stored setting
                            // reads "USD;EUR;GBP".
                            Find<TextBox>(dlg, "currenciesTextBox").Text = "usd, eur gbp";
                            Find<Button>(dlg, "okButton").PerformClick();
                        });
                        ((ToolStripMenuItem)MenuItem(window, "optionsToolStripMenuItem")).PerformClick();
                        Assert.Equal("USD;EUR;GBP", settings.ShowCurrencies);
                        // Saving the options must leave the rates provider setting as it was.
                        Assert.Equal("06C380F2-910E-4C8A-A3CB-BE970F9F8679", settings.CurrencyRatesProvider);
                        window.Close();
                    }
                });
            }
            finally
            {
                settings.ShowCurrencies = kept;
                settings.Save();
            }
        }

        [Fact]
        public void AboutShowsTheProgramAndTheServerVersion()
        {
            TestDatabase.Setup();
            OnUiThread(() =>
            {
                using (Dialogs dialogs = new Dialogs())
                {
                    MainWindow window = Start(dialogs);
                    string logo = null, server = null;
                    dialogs.On<About>(dlg =>
                    {
                        logo = Find<Label>(dlg, "logoLabel").Text;
                        server = Find<Label>(dlg, "serverVersionLabel").Text;
                        Find<Button>(dlg, "okButton").PerformClick();
                    });
                    ((ToolStripMenuItem)MenuItem(window, "about_MenuItem")).PerformClick();
                    // The dialog's labels are read inside the handler, before OK closes it, and
                    // are asserted after the modal call returns.
                    Assert.Equal("HB 2.0", logo);
                    Assert.Equal("Сервер приложения: HB 2.0", server);
                    window.Close();
                }
            });
        }

        [Fact]
        public void TheReportsTreeReadsChildrenOnExpanding()
        {
            TestDatabase.Setup();
            using (HBConnection other = Other())
            using (IHBExpenses expenses = other.CreateExpenses())
            {
                expenses.AddExpensesType("Продукты");
                expenses.AddExpensesName("Хлеб", "Продукты");
                expenses.Add(DateTime.Today, "Продукты", "Хлеб", 100, 1, "Рубль");
            }
            OnUiThread(() =>
            {
                using (Dialogs dialogs = new Dialogs())
                {
                    MainWindow window = Start(dialogs);
                    Section(window, "toolStripButton_reports").PerformClick();
                    ReportsControl view = (ReportsControl)Shown(window);
                    // The reports tree starts with five top-level nodes, and Расходы is the first
                    // of them.
                    Assert.Equal(5, view.Tree.Nodes.Count);
                    TreeNode root = view.Tree.Nodes[0];
                    Assert.Equal("Расходы", root.Text);

                    // Children are read only when a node is expanded, so each level is expanded
                    // before it is counted. The seed has one currency, one type and one name, so
                    // each level holds a single node.
                    root.Expand();
                    TreeNode currency = Assert.Single(root.Nodes.Cast<TreeNode>());
                    Assert.StartsWith("Рубль:", currency.Text);
                    currency.Expand();
                    TreeNode type = Assert.Single(currency.Nodes.Cast<TreeNode>());
                    Assert.StartsWith("Продукты:", type.Text);
                    type.Expand();
                    TreeNode name = Assert.Single(type.Nodes.Cast<TreeNode>());
                    Assert.StartsWith("Хлеб:", name.Text);
                    // The path leaves out the root and joins each node's text before its colon
                    // with "/".
                    Assert.Equal("Рубль/Продукты/Хлеб", ReportsControl.GetNodePath(name));
                    Assert.Empty(dialogs.Messages);
                    window.Close();
                }
            });
        }

        // The rules.

        [Fact]
        public void ACancelledSignInEndsTheProgram()
        {
            TestDatabase.Setup();
            OnUiThread(() =>
            {
                using (Dialogs dialogs = new Dialogs())
                {
                    // Cancelling Login makes the constructor throw HBException, so no window is
                    // made.
                    dialogs.On<Login>(login => Find<Button>(login, "cancelButton").PerformClick());
                    Assert.Throws<HBException>(() => new MainWindow());
                    dialogs.On<Login>(login =>
                    {
                        // Only the password is typed; the user field keeps whatever the dialog
                        // preset, and that must sign in as the admin.
                        Find<TextBox>(login, "passwordTextBox").Text = "admin";
                        Find<Button>(login, "okButton").PerformClick();
                    });
                    // Cancelling the database choice after a valid sign-in also ends construction
                    // with HBException.
                    dialogs.On<SelectTablespace>(select => Find<Button>(select, "cancelButton").PerformClick());
                    Assert.Throws<HBException>(() => new MainWindow());
                }
            });
        }

        [Fact]
        public void SelectTablespaceOkSetsTheWorkDatabase()
        {
            TestDatabase.Setup();
            using (HBConnection connection = new HBConnection())
            {
                connection.Open("ADMIN", "admin");
                // Before a work tablespace is set, the open connection refuses to create commands.
                Assert.Throws<HBException>(() => connection.CreateCommand());
                OnUiThread(() =>
                {
                    using (Dialogs dialogs = new Dialogs())
                    using (SelectTablespace select = new SelectTablespace(connection))
                    {
                        ListBox list = Find<ListBox>(select, "tablespaceListBox");
                        // The list shows the server's tablespaces in the server's order.
                        Assert.Equal(connection.GetAvailableTablespace(), list.Items.Cast<string>());
                        dialogs.On<SelectTablespace>(dlg => Find<Button>(dlg, "okButton").PerformClick());
                        // The queued handler presses OK, so the modal call returns OK.
                        Assert.Equal(DialogResult.OK, select.ShowDialog());
                    }
                });
                // The same connection now creates commands, which shows that OK set the work
                // tablespace.
                Assert.NotNull(connection.CreateCommand());
            }
        }

        [Fact]
        public void ChangePasswNeedsTheNewPasswordTwiceAndAWrongOldOneIsRefused()
        {
            TestDatabase.Setup();
            OnUiThread(() =>
            {
                using (ChangePassw dlg = new ChangePassw())
                {
                    // The dialog is not shown; OK is enabled only while the new password and its
                    // confirmation are equal.
                    Find<TextBox>(dlg, "newPasswTextBox").Text = "one";
                    Find<TextBox>(dlg, "confirmTextBox").Text = "two";
                    Assert.False(Find<Button>(dlg, "okButton").Enabled);
                    Find<TextBox>(dlg, "confirmTextBox").Text = "one";
                    Assert.True(Find<Button>(dlg, "okButton").Enabled);
                }
                using (Dialogs dialogs = new Dialogs())
                {
                    MainWindow window = Start(dialogs);
                    dialogs.On<ChangePassw>(dlg =>
                    {
                        Find<TextBox>(dlg, "passwTextBox").Text = "wrong";
                        Find<TextBox>(dlg, "newPasswTextBox").Text = "x";
                        Find<TextBox>(dlg, "confirmTextBox").Text = "x";
                        Find<Button>(dlg, "okButton").PerformClick();
                    });
                    ((ToolStripMenuItem)MenuItem(window, "changePasswordToolStripMenuItem")).PerformClick();
                    // A wrong old password yields exactly one message box, and it is not the
                    // confirmation.
                    Assert.Single(dialogs.Messages);
                    Assert.NotEqual("Пароль изменен", dialogs.Messages[0]);
                    window.Close();
                }
            });
            // Signing in again with the old password proves the refused change left it in place.
            Other().Dispose();
        }

        [Fact]
        public void OptionsCancelKeepsTheSettingsAndCurrenciesAreNormalized()
        {
            // Commas, semicolons and spaces all separate codes; the codes are trimmed, upper-cased
            // and joined by semicolons, and input with separators only gives an empty string.
            Assert.Equal("USD;EUR;GBP", Options.NormalizeCurrencies(" usd,eur ; gbp "));
            Assert.Equal("", Options.NormalizeCurrencies(" ; "));
            var settings = PELRILOR.Client.Properties.Settings.Default;
            string kept = settings.ShowCurrencies;
            OnUiThread(() =>
            {
                using (Dialogs dialogs = new Dialogs())
                using (Options options = new Options())
                {
                    dialogs.On<Options>(dlg =>
                    {
                        Find<TextBox>(dlg, "currenciesTextBox").Text = "CHF";
                        Find<Button>(dlg, "cancelButton").PerformClick();
                    });
                    // Cancel returns Cancel even after the field was edited, and the assertion
                    // below shows the setting was not written.
                    Assert.Equal(DialogResult.Cancel, options.ShowDialog());
                }
            });
            Assert.Equal(kept, settings.ShowCurrencies);
        }

        [Fact]
        public void SavingTheSettingsKeepsThoseNotRead()
        {
            // Separate Settings instances stand for separate starts; each reads the stored values.
            var first = new PELRILOR.Client.Properties.Settings();
            string currencies = first.ShowCurrencies, provider = first.CurrencyRatesProvider;
            Assert.NotEqual("", provider);
            // Another start that reads and saves only the user name, as the sign-in does.
            var second = new PELRILOR.Client.Properties.Settings();
            // Assigning the value it already had marks the user name, and only it, as read and
            // changed before the save.
            second.LastUserName = second.LastUserName;
            second.Save();
            var third = new PELRILOR.Client.Properties.Settings();
            // Saving one property must not erase the others stored by earlier starts.
            Assert.Equal(currencies, third.ShowCurrencies);
            Assert.Equal(provider, third.CurrencyRatesProvider);
        }

        [Fact]
        public void AShownViewMergesItsMenuAndTheNextViewTakesItBack()
        {
            TestDatabase.Setup();
            OnUiThread(() =>
            {
                using (Dialogs dialogs = new Dialogs())
                {
                    MainWindow window = Start(dialogs);
                    MenuStrip menu = Find<MenuStrip>(window, "menuStrip1");
                    Func<string[]> titles = () => menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
                    // The shown view's menu is merged between Окно and Настройки, so the third
                    // title names the current section.
                    Assert.Equal(new[] { "Файл", "Окно", "Расходы", "Настройки", "Справка" }, titles());
                    Section(window, "toolStripButton_profits").PerformClick();
                    Assert.Equal(new[] { "Файл", "Окно", "Доходы", "Настройки", "Справка" }, titles());
                    // The reports view has a toolbar and no menu.
                    Section(window, "toolStripButton_reports").PerformClick();
                    Assert.Equal(new[] { "Файл", "Окно", "Настройки", "Справка" }, titles());
                    // The reports view's Menu is null, so after the switch no section menu is left
                    // behind.
                    Assert.Null(Shown(window).Menu);
                    window.Close();
                }
            });
        }

        // The number field of the expense entry.
        [Fact]
        public void ANumericControlTakesDigitsOneSeparatorAndBackspace()
        {
            OnUiThread(() =>
            {
                // ReadOnly is set, yet the keys below still change the value, because OnKeyPress
                // is called directly through reflection.
                using (var box = new NumericControl { ReadOnly = true })
                {
                    int changes = 0;
                    box.ValueChanged += delegate { changes++; };
                    var keyPress = typeof(NumericControl).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
                    // Traced: 1 gives 1, 2 gives 12, "." leaves 12 with no event, 5 gives 12.5,
                    // the second "." is refused, 7 gives 12.57 and Backspace gives 12.5; that is
                    // five changes.
                    foreach (char key in "12.5.7\b")
                        keyPress.Invoke(box, new object[] { new KeyPressEventArgs(key) });
                    // "12." is still 12, the second separator is refused, Backspace drops the 7.
                    Assert.Equal(12.5, box.Value);
                    Assert.Equal(5, changes);
                    box.Value = 0;
                    // Zero is shown as "0", with no decimal part.
                    Assert.Equal("0", box.Text);
                }
            });
        }

        [Fact]
        public void AReportNodesPathSegmentIsItsTextBeforeTheColon()
        {
            // The segment is the text before the colon, or the whole text when there is no colon.
            Assert.Equal("Продукты", ReportsControl.GetSegment("Продукты: 1 250,00"));
            Assert.Equal("Покупка", ReportsControl.GetSegment("Покупка"));
            TreeNode root = new TreeNode("Расходы");
            TreeNode type = root.Nodes.Add("Продукты: 100");
            TreeNode name = type.Nodes.Add("Хлеб: 100");
            // The root contributes no segment, so its own path is empty.
            Assert.Equal("", ReportsControl.GetNodePath(root));
            Assert.Equal("Продукты", ReportsControl.GetNodePath(type));
            Assert.Equal("Продукты/Хлеб", ReportsControl.GetNodePath(name));
        }

        [Fact]
        public void AListingBecomesATableWithTheRecordsFields()
        {
            TestDatabase.Setup();
            using (HBConnection connection = Other())
            {
                using (IHBCurrency currency = connection.CreateCurrency())
                {
                    // The columns come from the record's fields in order, name then id, and the
                    // first row is the currency that Setup creates.
                    System.Data.DataTable names = OperationsControl.ToTable(currency.CurrencyNames);
                    Assert.Equal(new[] { "currency_name", "currency_id" }, names.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
                    Assert.Equal("Рубль", names.Rows[0]["currency_name"]);
                    // An empty listing still becomes a table, with no rows.
                    Assert.Equal(0, OperationsControl.ToTable(currency[null, null]).Rows.Count);
                }
            }
        }
    }
}
