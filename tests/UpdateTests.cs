/*
 * Runs the real main window against a local web server. The constructor points the default web
 * proxy at that server, so every request the client makes lands there, and Dispose restores the
 * proxy and clears the installed version. Each test sets a packed installed version, then
 * WithWindow shows the window on its own STA thread. On that thread a timer signs in and records
 * each dialog, while the test body pumps messages until the expected count appears. The shared
 * dialog list is read only after that thread has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using HB.WebServices;
using PELRILOR.Client.Forms;
using Xunit;

namespace PELRILOR.Tests
{
    // Check for updates and the product counter: the main window's start runs the quiet check
    // and posts the counter, the Help menu runs the check, against Dispatcher.php of the web
    // stand-in (versions.xml offers 2.1.0.0 and 2.0.0.0). The installed version is set as an
    // installer would leave it: ProductCode and the packed Version of its Uninstall key.
    public class UpdateTests : IDisposable
    {
        const string Latest = "У Вас установлена последняя версия программного обеспечения.";
        /// <summary>
        /// Port 0 lets the server take any free port, which Start returns; since the field is
        /// static, one server serves the whole class.
        /// </summary>
        static readonly int Port = HB.WebServices.Program.Start(0);
        readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        public UpdateTests()
        {
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _proxy;
            Installed(0);
        }

        [Fact]
        public void TheMenusCheckFindsANewerVersionAndTheFormShowsIt()
        {
            string form = "Установлена версия 2.0.0.5. Доступна новая версия:|HB 2.0 2.1.0.0 (2026-11-20)" + Environment.NewLine
                + "Курсы валют ЦБ РФ в строке состояния, отчет о динамике курсов в Excel.";
            // The quiet check at the start shows the form too.
            var shown = WithWindow(0x02000005, (window, dialogs) =>
            {
                Pump(() => dialogs.Count == 1);
                CheckUpdate(window);
                Pump(() => dialogs.Count == 2);
            });
            // The quiet check and the menu check each showed the same form once.
            Assert.Equal(new[] { form, form }, shown);
        }

        [Fact]
        public void TheMenusCheckSaysTheVersionIsTheLatestAndTheQuietOneShowsNothing()
        {
            var shown = WithWindow(0x02010000, (window, dialogs) =>
            {
                // With nothing to wait for, this pumps for the full three seconds so the quiet
                // check can finish; at 0x02010000 it finds nothing newer and must stay silent.
                Pump(() => false, 3);
                Assert.Empty(dialogs);
                CheckUpdate(window);
                Pump(() => dialogs.Count == 1);
            });
            Assert.Equal(new[] { Latest }, shown);
        }

        [Fact]
        public void TheCounterReachesTheDispatcherWithTheInstalledVersion()
        {
            // The server's request threads add to Counters, so the list is cleared and read under
            // its lock.
            lock (Dispatcher.Counters) Dispatcher.Counters.Clear();
            Func<Dictionary<string, string>> counter = () =>
            {
                lock (Dispatcher.Counters) return Dispatcher.Counters.SingleOrDefault();
            };
            WithWindow(0x02010000, (window, dialogs) => Pump(() => counter() != null));
            Assert.Equal("hb-2.1.0.0", counter()["product"]);
            Assert.Equal("HB 2.0 (2.1.0.0)", counter()["agent"]);
        }

        [Fact]
        public void AnUnreachableDispatcherIsReportedByTheMenuOnly()
        {
            // Binding to port 0 finds a free port; stopping the listener leaves nothing there, so
            // every connection through the proxy is refused.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)closed.LocalEndpoint).Port);
            closed.Stop();
            var shown = WithWindow(0x02000005, (window, dialogs) =>
            {
                Pump(() => false, 3);
                Assert.Empty(dialogs);
                CheckUpdate(window);
                Pump(() => dialogs.Count == 1);
            });
            // Only the menu check reports the failure, with a message naming the connection error.
            Assert.Contains("Connect", Assert.Single(shown));
        }

        // The installed version in the registry (0: none), read afresh by the program.
        static void Installed(int packed)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\VELVAVEL\HB 2.0"))
            {
                // The false argument lets a missing value pass without an exception.
                if (packed == 0) key.DeleteValue("ProductCode", false);
                else key.SetValue("ProductCode", "{HB-TEST}");
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{HB-TEST}"))
            {
                key.SetValue("Version", packed);
            }
            // Without this, a version cached during an earlier test would be used instead of the
            // one just written.
            typeof(PELRILOR.Client.Program).GetField("_installedVersion", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        static void CheckUpdate(MainWindow window)
        {
            // Find searches nested controls. The item is looked up among every top-level menu's
            // drop-down items, and Single fails if the name is missing or repeated.
            var menu = (MenuStrip)window.Controls.Find("menuStrip1", true)[0];
            menu.Items.OfType<ToolStripMenuItem>().SelectMany(i => i.DropDownItems.OfType<ToolStripItem>())
                .Single(i => i.Name == "checkUpdateToolStripMenuItem").PerformClick();
        }

        static void Pump(Func<bool> until, int seconds = 30)
        {
            // Each pass handles pending messages, so timer ticks and dialogs run, and then sleeps
            // 20 ms. A timeout simply returns and leaves any failure to the caller's assertions.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !until() && DateTime.Now < end; Thread.Sleep(20)) Application.DoEvents();
        }

        // Signs in to a new database with the installed version given and runs the body with the
        // main window shown. The dialogs that appear are closed and listed: the update form as
        // "title|versions", a message box by its text.
        static List<string> WithWindow(int installed, Action<MainWindow, List<string>> body)
        {
            TestDatabase.Setup();
            Installed(installed);
            var dialogs = new List<string>();
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // Holds the forms already handled, so each dialog is answered and listed once
                    // even though it stays open across several ticks.
                    var seen = new HashSet<Form>();
                    using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
                    {
                        timer.Tick += delegate
                        {
                            // The list is copied first because answering a form can change
                            // OpenForms; forms that need Invoke belong to another thread and are
                            // skipped.
                            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !f.InvokeRequired && seen.Add(f)).ToList())
                            {
                                if (form is Login)
                                {
                                    // The login form is given the password and confirmed; the
                                    // database choice is confirmed as it stands.
                                    form.Controls.Find("passwordTextBox", true)[0].Text = "admin";
                                    ((Button)form.Controls.Find("okButton", true)[0]).PerformClick();
                                }
                                else if (form is SelectTablespace) ((Button)form.Controls.Find("okButton", true)[0]).PerformClick();
                                else if (form is CheckUpdateForm)
                                {
                                    dialogs.Add(form.Controls.Find("titleLabel", true)[0].Text + "|" + form.Controls.Find("versionsTextBox", true)[0].Text);
                                    // Setting DialogResult closes the modal form and returns
                                    // control to the code that showed it.
                                    form.DialogResult = DialogResult.Cancel;
                                }
                                else if (!(form is MainWindow))
                                {
                                    // Any other form is taken as a message box, and its text is
                                    // read from its private msgbox_text field.
                                    dialogs.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
                                    form.DialogResult = DialogResult.OK;
                                }
                            }
                        };
                        timer.Start();
                        var window = new MainWindow();
                        window.Show();
                        body(window, dialogs);
                        window.Close();
                    }
                }
                catch (Exception exc)
                {
                    error = exc;
                }
            });
            // Windows Forms needs a single-threaded apartment for its windows and dialogs.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A body that hangs fails the test after two minutes instead of blocking the run.
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)));
            // An exception on the window thread would otherwise be lost, so it is rethrown here,
            // wrapped with its message.
            if (error != null) throw new Exception(error.Message, error);
            return dialogs;
        }
    }
}
