/*
 * Tests the expense entry dialog, from the main window's toolbar and on its own, against a test
 * database. Run starts a thread with a message loop. A timer on that thread hands each shown form
 * of a registered type to the first handler registered for that type, and removes that handler.
 * Tests register their handlers before the action that opens the dialog, and registrations for one
 * type are used in the order they were made. A message box with no handler, an exception in a
 * handler or in the body, or a thread that runs longer than two minutes fails the test on the
 * calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELRILOR.Client.Controls;
using PELRILOR.Client.Controls.Inside;
using PELRILOR.Client.Forms;
using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;
using Xunit;

namespace PELRILOR.Tests
{
    // Expense entry: AddExpense opened from the expenses view's toolbar in the main window,
    // its dialogs answered by a timer on the window's thread, as a user would answer them.
    public class ExpenseEntryTests
    {
        // Runs the body on an STA thread where a timer answers each dialog with the next handler
        // given for its type; a message box that no handler is given for fails the test.
        static void Run(Action<Action<Type, Action<Form>>> body)
        {
            // Keeps only the first failure, whether it came from the body, a handler or an
            // unexpected message; it is rethrown once the thread ends.
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                var handlers = new List<KeyValuePair<Type, Action<Form>>>();
                // Forms already handled or reported, so that a later tick never touches a
                // still-open dialog a second time.
                var seen = new HashSet<Form>();
                using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    timer.Tick += delegate
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        {
                            // Matches by exact runtime type. FindIndex takes the earliest
                            // registration, so two handlers for EditBox are used in the order they
                            // were added.
                            int i = handlers.FindIndex(h => h.Key == form.GetType());
                            // Message boxes are recognised by their type name, because the form
                            // type behind MessageBox is not public.
                            bool message = form.GetType().Name.Contains("MessageBox");
                            if (!form.Visible || seen.Contains(form) || (i < 0 && !message)) continue;
                            seen.Add(form);
                            // An error message fails the test once it is closed.
                            if (i < 0)
                            {
                                error = error ?? new Exception("a message: " + form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form));
                                form.Close();
                                continue;
                            }
                            Action<Form> handler = handlers[i].Value;
                            // Removed before it runs, so each handler answers exactly one form.
                            handlers.RemoveAt(i);
                            // Run from the dialog's own loop, so that the timer answers the dialogs it opens.
                            form.BeginInvoke((MethodInvoker)delegate
                            {
                                // A failed assertion inside a handler closes its dialog, so the
                                // blocked ShowDialog returns and the body can finish.
                                try { handler(form); }
                                catch (Exception exc) { error = error ?? exc; form.Close(); }
                            });
                        }
                    };
                    timer.Start();
                    // The delegate passed to the body only registers; nothing runs until the timer
                    // finds a matching form.
                    try { body((type, handler) => handlers.Add(new KeyValuePair<Type, Action<Form>>(type, handler))); }
                    catch (Exception exc) { error = error ?? exc; }
                }
            });
            // Windows Forms dialogs need a single-threaded apartment thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join times out after two minutes, which catches a dialog that nobody answered and
            // that blocks the thread.
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "the window's thread did not finish");
            // Wrapped so the exception is raised on the test thread while the original stays as
            // its inner exception.
            if (error != null) throw new Exception(error.Message, error);
        }

        static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches the whole control tree; Single throws if the name is missing or used twice,
            // and the cast throws if the type is wrong.
            return (T)parent.Controls.Find(name, true).Single();
        }

        // A database with the types "Продукты" (names "Хлеб", "Молоко") and "Транспорт" ("Метро",
        // "Автобус").
        static HBConnection Prepare()
        {
            // The connection is returned open, and the caller disposes it. Tests that only need
            // the data dispose it at once.
            HBConnection connection = TestDatabase.Connect();
            using (IHBExpenses expenses = connection.CreateExpenses())
            {
                expenses.AddExpensesType("Продукты");
                expenses.AddExpensesName("Хлеб", "Продукты");
                expenses.AddExpensesName("Молоко", "Продукты");
                expenses.AddExpensesType("Транспорт");
                expenses.AddExpensesName("Метро", "Транспорт");
                expenses.AddExpensesName("Автобус", "Транспорт");
            }
            return connection;
        }

        // The program's start (sign-in, the database), showing the expenses view.
        static OperationsControl Start(Action<Type, Action<Form>> on)
        {
            // Both handlers are registered before the main window is created, so they are ready
            // when start-up shows the sign-in and the database choice.
            on(typeof(Login), login =>
            {
                Find<TextBox>(login, "userTextBox").Text = "ADMIN";
                Find<TextBox>(login, "passwordTextBox").Text = "admin";
                Find<Button>(login, "okButton").PerformClick();
            });
            on(typeof(SelectTablespace), select => Find<Button>(select, "okButton").PerformClick());
            MainWindow window = new MainWindow();
            window.Show();
            // Lets the shown window handle its pending messages before its panel is read.
            Application.DoEvents();
            // The expenses view is taken as the first control in the window's main panel.
            return (OperationsControl)Find<Panel>(window, "_control_panel").Controls[0];
        }

        // Fills the dialog: a type, a name, count, sum.
        static void Enter(Form dlg, string type, string name, double count, double sum)
        {
            ComboBox types = Find<ComboBox>(dlg, "Type_comboBox"), names = Find<ComboBox>(dlg, "Name_comboBox");
            // The type is set first, so the names list matches it when the name is chosen.
            // FindStringExact returns -1 for a missing text, and index -1 clears the selection; an
            // empty name relies on this.
            types.SelectedIndex = types.FindStringExact(type);
            names.SelectedIndex = names.FindStringExact(name);
            Find<NumericControl>(dlg, "countNumericControl").Value = count;
            Find<NumericControl>(dlg, "expenseNumericControl").Value = sum;
        }

        static string[] Rows(OperationsControl view)
        {
            // One string per grid row: type, name, count, sum and currency joined by "|". An entry
            // with count 2 and sum 45.5 reads "Продукты|Хлеб|2|45.5|Рубль".
            return view.Grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells["expense_type"].Value, r.Cells["expense_name"].Value,
                r.Cells["expense_count"].Value, r.Cells["expense_sum"].Value, r.Cells["currency"].Value)).ToArray();
        }

        [Fact]
        public void AddWithOkShowsTheEntryInTheView()
        {
            // A second connection, kept open for the whole run, lets the test change the data
            // while the dialog is up.
            using (HBConnection other = Prepare())
            Run(on =>
            {
                OperationsControl view = Start(on);
                on(typeof(AddExpense), dlg =>
                {
                    // A name that another user removes meanwhile fails the save: the error is
                    // shown and the dialog stays with its input.
                    Enter(dlg, "Продукты", "Молоко", 2, 45.5);
                    using (IHBExpenses expenses = other.CreateExpenses())
                        expenses.RemoveExpensesName("Молоко");
                    // Registered just before the failing save, so the error box it shows is
                    // expected and closed instead of failing the test.
                    on(typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic), box => box.Close());
                    Find<Button>(dlg, "ok_button").PerformClick();
                    // DialogResult still None means OK did not close the dialog.
                    Assert.Equal(DialogResult.None, dlg.DialogResult);
                    Enter(dlg, "Продукты", "Хлеб", 2, 45.5);
                    Find<Button>(dlg, "ok_button").PerformClick();
                });
                view.Toolbar.Items["_add_button"].PerformClick();
                // Only one row: the failed save with Молоко added nothing.
                Assert.Equal(new[] { "Продукты|Хлеб|2|45.5|Рубль" }, Rows(view));
                // Closing the main window before the body returns leaves no form open.
                view.FindForm().Close();
            });
        }

        [Fact]
        public void NextAddsSeveralAndTheViewShowsEachAtOnce()
        {
            Prepare().Dispose();
            Run(on =>
            {
                OperationsControl view = Start(on);
                on(typeof(AddExpense), dlg =>
                {
                    Enter(dlg, "Продукты", "Хлеб", 1, 10);
                    Find<Button>(dlg, "next_button").PerformClick();
                    // Next saves at once; the row is already in the view while the dialog is still
                    // open.
                    Assert.Equal(new[] { "Продукты|Хлеб|1|10|Рубль" }, Rows(view));
                    // The dialog stays, with the type and the name kept and count and sum cleared.
                    Assert.Equal("Хлеб", Find<ComboBox>(dlg, "Name_comboBox").Text);
                    Assert.Equal(0, Find<NumericControl>(dlg, "countNumericControl").Value);
                    Enter(dlg, "Транспорт", "Метро", 2, 60);
                    Find<Button>(dlg, "next_button").PerformClick();
                    // The second Next adds a row without replacing the first.
                    Assert.Equal(2, Rows(view).Length);
                    Find<Button>(dlg, "cancel_button").PerformClick();
                });
                view.Toolbar.Items["_add_button"].PerformClick();
                Assert.Contains("Транспорт|Метро|2|60|Рубль", Rows(view));
                view.FindForm().Close();
            });
        }

        [Fact]
        public void EditChangesTheSelectedEntry()
        {
            using (HBConnection connection = Prepare())
            using (IHBExpenses expenses = connection.CreateExpenses())
            {
                // Add takes the sum before the count: sum 10 and count 1 show as "…|1|10|…".
                expenses.Add(DateTime.Today, "Продукты", "Хлеб", 10, 1, "Рубль");
                expenses.Add(DateTime.Today.AddDays(-1), "Транспорт", "Метро", 30, 3, "Рубль");
            }
            Run(on =>
            {
                OperationsControl view = Start(on);
                // Row 1 is the second row, yesterday's Метро entry, which is the row the edit
                // button opens.
                view.Grid.CurrentCell = view.Grid.Rows[1].Cells[0];
                on(typeof(AddExpense), dlg =>
                {
                    // The dialog shows the selected entry.
                    Assert.Equal(DateTime.Today.AddDays(-1), Find<DateTimePicker>(dlg, "dateTimePicker1").Value.Date);
                    Assert.Equal("Транспорт", Find<ComboBox>(dlg, "Type_comboBox").Text);
                    Assert.Equal("Метро", Find<ComboBox>(dlg, "Name_comboBox").Text);
                    // The sum field shows 30, the sum given to Add.
                    Assert.Equal(30, Find<NumericControl>(dlg, "expenseNumericControl").Value);
                    Enter(dlg, "Продукты", "Молоко", 2, 80);
                    Find<Button>(dlg, "ok_button").PerformClick();
                });
                view.Toolbar.Items["_edit_button"].PerformClick();
                // The edited row stays in second place and the first row is unchanged.
                Assert.Equal(new[] { "Продукты|Хлеб|1|10|Рубль", "Продукты|Молоко|2|80|Рубль" }, Rows(view));
                view.FindForm().Close();
            });
        }

        [Fact]
        public void NewTypeNameAndCurrencyAreCreatedAndChosen()
        {
            // A fresh database with no types, names or currencies of its own.
            TestDatabase.Setup();
            Run(on =>
            {
                OperationsControl view = Start(on);
                // Three EditBox handlers, used in this order: the type button gets the first, the
                // name button the second, the currency button the third.
                foreach (string value in new[] { "Связь", "Интернет", "USD" })
                    on(typeof(EditBox), box =>
                    {
                        Find<TextBox>(box, "valueTextBox").Text = value;
                        Find<Button>(box, "ok_button").PerformClick();
                    });
                on(typeof(AddExpense), dlg =>
                {
                    // The create buttons run one after another, so each EditBox is answered before
                    // the next one opens.
                    Find<Button>(dlg, "CreateType_button").PerformClick();
                    Find<Button>(dlg, "CreateName_button").PerformClick();
                    Find<Button>(dlg, "createCurrencyButton").PerformClick();
                    Enter(dlg, "Связь", "Интернет", 1, 500);
                    // The new currency becomes the chosen one.
                    Assert.Equal("USD", Find<ComboBox>(dlg, "currencyComboBox").Text);
                    Find<Button>(dlg, "ok_button").PerformClick();
                });
                view.Toolbar.Items["_add_button"].PerformClick();
                Assert.Equal(new[] { "Связь|Интернет|1|500|USD" }, Rows(view));
                view.FindForm().Close();
            });
        }

        [Fact]
        public void FindATypeByNameAndAnItemByTyping()
        {
            Prepare().Dispose();
            Run(on =>
            {
                OperationsControl view = Start(on);
                on(typeof(FindExpensesType), find =>
                {
                    ((FindExpensesType)find).FindText = "мет";
                    Find<Button>(find, "ok_button").PerformClick();
                });
                on(typeof(FindComboBox), find =>
                {
                    ((FindComboBox)find).FindText = "дукт";
                    ((FindComboBox)find).Choose();
                });
                on(typeof(AddExpense), dlg =>
                {
                    ComboBox types = Find<ComboBox>(dlg, "Type_comboBox");
                    // The type search is opened from the type list's context menu.
                    types.ContextMenuStrip.Items["FindTypeExpenses_MenuItem"].PerformClick();
                    Assert.Equal("Транспорт", types.Text);
                    Assert.Equal("Метро", Find<ComboBox>(dlg, "Name_comboBox").Text);
                    // A key typed in a list opens the search window over its items.
                    typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(types, new object[] { new KeyPressEventArgs('т') });
                    // Polls for up to about two seconds (100 rounds of 20 ms), handling messages
                    // so the timer can open and answer the search window.
                    for (int i = 0; i < 100 && types.Text != "Продукты"; i++) { Application.DoEvents(); Thread.Sleep(20); }
                    // The text "дукт" typed in the search window picks Продукты.
                    Assert.Equal("Продукты", types.Text);
                    Find<Button>(dlg, "cancel_button").PerformClick();
                });
                view.Toolbar.Items["_add_button"].PerformClick();
                view.FindForm().Close();
            });
        }

        // The rules.

        [Fact]
        public void OkAndNextStayDisabledWhileTheNameIsEmptyOrTheCountOrTheSumIsZero()
        {
            using (HBConnection connection = Prepare())
            {
                using (IHBExpenses expenses = connection.CreateExpenses())
                    expenses.AddExpensesType("Связь");
                Run(on =>
                {
                    // The dialog is created and shown without the main window. It stays inside
                    // Run, so an unexpected message box still fails the test.
                    using (AddExpense dlg = new AddExpense(connection))
                    {
                        dlg.Show();
                        Button ok = Find<Button>(dlg, "ok_button"), next = Find<Button>(dlg, "next_button");
                        // Also checks on each call that OK and Next are enabled together.
                        Func<bool> enabled = () => { Assert.Equal(ok.Enabled, next.Enabled); return ok.Enabled; };
                        Assert.False(enabled());
                        Enter(dlg, "Продукты", "Хлеб", 1, 10);
                        Assert.True(enabled());
                        Enter(dlg, "Продукты", "Хлеб", 0, 10);
                        Assert.False(enabled());
                        Enter(dlg, "Продукты", "Хлеб", 1, 0);
                        Assert.False(enabled());
                        // A type without names leaves the name empty.
                        Enter(dlg, "Связь", "", 1, 10);
                        Assert.Equal("", Find<ComboBox>(dlg, "Name_comboBox").Text);
                        Assert.False(enabled());
                    }
                });
            }
        }

        [Fact]
        public void MultiplyByCountStoresThePriceTimesTheCount()
        {
            using (HBConnection connection = Prepare())
            {
                Run(on =>
                {
                    using (AddExpense dlg = new AddExpense(connection))
                    {
                        dlg.Show();
                        // 4 at 12.5 each; with the box checked the saved sum should be 4 × 12.5 =
                        // 50.
                        Enter(dlg, "Продукты", "Молоко", 4, 12.5);
                        Find<CheckBox>(dlg, "MulOfExpense_checkBox").Checked = true;
                        // Next saves without closing, so the entry is stored before the dialog is
                        // disposed.
                        Find<Button>(dlg, "next_button").PerformClick();
                    }
                });
                using (IHBExpenses expenses = connection.CreateExpenses())
                    Assert.Equal(50.0, OperationsControl.ToTable(expenses[null, null]).Rows[0]["expense_sum"]);
            }
        }
    }
}
