/*
 * Tests the currency rates from the provider to the screen. Each test points
 * WebRequest.DefaultWebProxy at the port returned by HB.WebServices.Program.Start, so
 * RURatesProvider's requests go there. Provider tests call RURatesProvider directly. Window tests
 * go through WithRates, which prepares a database, signs in through the dialogs and waits for the
 * status strip's rate labels, all on the STA thread that OnUiThread makes. Excel captures what the
 * report menu items print to the console.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELRILOR.Client.Forms;
using PELRILOR.CurrencyRatesProvider.RU;
using Xunit;

namespace PELRILOR.Tests
{
    // The currency rates: RURatesProvider through its DailyInfo client against the web
    // stand-in, started in this process and used as the HTTP proxy, as the client's start does;
    // the main window's rate labels and its report sent to the Excel stand-in; the providers
    // offered by Options.
    public class RatesTests : IDisposable
    {
        /// <summary>
        /// Static, so the server starts once for the class and every test shares the returned port.
        /// </summary>
        static readonly int Port = HB.WebServices.Program.Start(0);
        /// <summary>
        /// Captured per instance before the constructor replaces the proxy, so Dispose can restore
        /// whatever proxy was global before this test.
        /// </summary>
        readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        public RatesTests()
        {
            // xUnit builds a new instance for each test, so every test routes default web
            // requests, including the provider's, through the local port.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _proxy;
        }

        [Fact]
        public void ProviderGivesCurrenciesDailyRateDynamicsAndLastDate()
        {
            var provider = new RURatesProvider();
            // Single throws unless exactly one currency has this abbreviation, so a duplicate also
            // fails the test.
            var usd = provider.GetCurrencies().Single(c => c.Abbreviation == "USD");
            Assert.Equal("R01235", usd.Code);
            // QuotName exists only on RUCurrencyEntity, so OfType is needed to reach it from the
            // general currency list.
            Assert.Equal("100 Японских иен", provider.GetCurrencies().OfType<RUCurrencyEntity>().Single(c => c.Abbreviation == "JPY").QuotName);

            var last = provider.LastCurrencyRateDailyDate();
            Assert.Equal(new DateTime(2026, 12, 12), last);
            Assert.Equal(74.9252, provider.GetCurrencyRateDaily(usd, last));
            // No rates on Sunday 6 and Monday 7 December.
            var week = provider.GetCurrencyRateDailyDyn(usd, last.AddDays(-6), last);
            // Seven days back give five keys because days without rates are left out of the
            // dictionary rather than given a value.
            Assert.Equal(new[] { 8, 9, 10, 11, 12 }, week.Keys.Select(d => d.Day));
            Assert.Equal(74.8111, week[new DateTime(2026, 12, 10)]);
        }

        [Fact]
        public void StatusStripShowsRatesWithTheirSignedDayChange()
        {
            WithRates((window, labels) =>
            {
                // Each label shows the abbreviation and the rate rounded to two places: 74.9252
                // shows as 74.93 and 89.3156 as 89.32.
                Assert.Equal(new[] { "USD 74.93", "EUR 89.32" }, labels.Select(l => l.Text));
                // 74.9252 - 75.0685 and 89.3156 - 89.2911: the rise keeps its "+".
                Assert.Equal(new[] { "-0.14", "+0.02" }, labels.Select(l => l.ToolTipText));
                Assert.All(labels, l => Assert.NotNull(l.Image));
            });
        }

        [Fact]
        public void ContextMenuSendsOneOrAllShownCurrenciesToExcel()
        {
            WithRates((window, labels) =>
            {
                // Field reads the private designer field by reflection; a wrong name makes
                // GetField return null, and the call then throws.
                var menu = (ContextMenuStrip)Field(window, "contextMenuStrip1");
                // A right click on the EUR label opens the menu for it.
                typeof(ToolStripItem).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(labels[1], new object[] { new MouseEventArgs(MouseButtons.Right, 1, 3, 3, 0) });
                // OnMouseUp is protected, so it is invoked by reflection to give the EUR label a
                // right-button release. PerformClick then runs each item's handler synchronously
                // while Excel captures the console.
                string one = Excel(() => menu.Items["singleCurrencyDynToolStripMenuItem"].PerformClick());
                string all = Excel(() => menu.Items["allCurrencyDynToolStripMenuItem"].PerformClick());

                // A year back from the last date: 262 days with rates below the header.
                Assert.StartsWith("Excel (stand-in): Book1\nSheet1:\nДата\tEUR\n2025-12-12\t95.6175\n", one);
                // The range ends at row 263: the header in row 1 plus 262 dated rows. Column B
                // holds the one currency, while the all-currencies report spans A to C.
                Assert.EndsWith("2026-12-12\t89.3156\nChart1: xlXYScatterSmoothNoMarkers, data Sheet1!A1:B263 by xlColumns\n", one);
                Assert.StartsWith("Excel (stand-in): Book1\nSheet1:\nДата\tUSD\tEUR\n2025-12-12\t79.8348\t95.6175\n", all);
                Assert.EndsWith("2026-12-12\t74.9252\t89.3156\nChart1: xlXYScatterSmoothNoMarkers, data Sheet1!A1:C263 by xlColumns\n", all);
            });
        }

        [Fact]
        public void ACurrencyWithOneRateGetsNoLabelAndADayWithoutRateLeavesItsCellEmpty()
        {
            // AZN has one rate only; CNY has none on 10 June 2026.
            WithRates((window, labels) =>
            {
                // Two labels still appear, so the wait in WithRates, which ends at two labels, is
                // satisfied.
                Assert.Equal(new[] { "USD 74.93", "CNY 11.49" }, labels.Select(l => l.Text));
                var menu = (ContextMenuStrip)Field(window, "contextMenuStrip1");
                string all = Excel(() => menu.Items["allCurrencyDynToolStripMenuItem"].PerformClick());
                // A missing rate leaves an empty cell after its tab rather than a zero or -1, and
                // the other dates keep both columns.
                Assert.Contains("\n2026-06-09\t75.8451\t10.8926\n2026-06-10\t76.1148\t\n2026-06-11\t76.408\t10.8199\n", all);
            }, "USD;AZN;CNY");
        }

        [Fact]
        public void DayWithoutRateGivesMinusOne()
        {
            var provider = new RURatesProvider();
            // Uses whichever currency comes first; -1 marks a day with no rate instead of an
            // exception.
            Assert.Equal(-1, provider.GetCurrencyRateDaily(provider.GetCurrencies()[0], new DateTime(2026, 12, 6)));
        }

        [Fact]
        public void OptionsOfferTheProvidersByDescriptionAndSaveTheChosenId()
        {
            var settings = PELRILOR.Client.Properties.Settings.Default;
            // A value that matches no provider id makes the combo box open with no selection.
            settings.CurrencyRatesProvider = "none";
            OnUiThread(() =>
            {
                using (var options = new Options())
                {
                    options.Show();
                    var combo = (ComboBox)options.Controls.Find("providerComboBox", true)[0];
                    Assert.Equal(new[] { "Центральный Банк России" }, combo.Items.Cast<object>().Select(combo.GetItemText));
                    // The provider in use is not among them: nothing is chosen.
                    Assert.Equal(-1, combo.SelectedIndex);
                    combo.SelectedIndex = 0;
                    ((Button)options.Controls.Find("okButton", true)[0]).PerformClick();
                }
            });
            // Settings.Default is shared, so this value remains for later code in the same
            // process.
            Assert.Equal("06C380F2-910E-4C8A-A3CB-BE970F9F8679", settings.CurrencyRatesProvider);
        }

        // Signs in to a new database as a user would; the window's start finds the provider that
        // the settings name and shows the rates of the currencies given (USD and EUR) on its status strip.
        static void WithRates(Action<MainWindow, ToolStripStatusLabel[]> body, string currencies = "USD;EUR")
        {
            // ShowCurrencies is set before the window is built, so the window reads this
            // semicolon-separated list when it starts.
            TestDatabase.Setup();
            PELRILOR.Client.Properties.Settings.Default.ShowCurrencies = currencies;
            OnUiThread(() =>
            {
                MainWindow window;
                // Ticks run only while a message loop pumps this thread, such as a dialog's during
                // the MainWindow constructor. The timer is disposed once the constructor returns.
                using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    timer.Tick += delegate
                    {
                        // ToList takes a snapshot because pressing OK closes a form and changes
                        // Application.OpenForms mid-loop; InvokeRequired excludes forms owned by
                        // other threads.
                        foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !f.InvokeRequired).ToList())
                        {
                            if (form is Login)
                            {
                                form.Controls.Find("passwordTextBox", true)[0].Text = "admin";
                                ((Button)form.Controls.Find("okButton", true)[0]).PerformClick();
                            }
                            else if (form is SelectTablespace) ((Button)form.Controls.Find("okButton", true)[0]).PerformClick();
                        }
                    };
                    timer.Start();
                    window = new MainWindow();
                }
                window.Show();
                var strip = (StatusStrip)Field(window, "statusStrip1");
                // Only labels with a Tag count as rate labels, so other status items never reach
                // the body.
                Func<ToolStripStatusLabel[]> labels = () => strip.Items.OfType<ToolStripStatusLabel>().Where(l => l.Tag != null).ToArray();
                // The rates come on the window's worker thread.
                for (DateTime end = DateTime.Now.AddSeconds(30); labels().Length < 2 && DateTime.Now < end; Thread.Sleep(20)) Application.DoEvents();
                // After 30 seconds the body runs with whatever labels exist, so a late or failed
                // load fails an assertion instead of hanging.
                body(window, labels());
                window.Close();
            });
        }

        static void OnUiThread(Action body)
        {
            Exception error = null;
            // The body runs on a new thread so the test thread can wait with a limit; any
            // exception, including a failed assertion, is kept for rethrow.
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception exc) { error = exc; }
            });
            // Windows Forms needs a single-threaded apartment, and the apartment state must be set
            // before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A body that blocks for more than two minutes fails here, but the thread is not
            // stopped.
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)));
            // Rethrows on the test thread, keeping the original exception and its stack as the
            // inner exception.
            if (error != null) throw new Exception(error.Message, error);
        }

        static object Field(MainWindow window, string name)
        {
            return typeof(MainWindow).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
        }

        // What the Excel stand-in prints while the action runs.
        static string Excel(Action action)
        {
            // With NewLine set to "\n", WriteLine output ends lines with "\n", as the expected
            // strings do.
            var output = new StringWriter { NewLine = "\n" };
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a failing action does not leave later console output
                // captured.
                Console.SetOut(console);
            }
            string text = output.ToString();
            // Drops anything printed before the first marker; if the marker never appears, IndexOf
            // gives -1 and Substring throws.
            return text.Substring(text.IndexOf("Excel (stand-in)"));
        }
    }
}
