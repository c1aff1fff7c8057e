/*
 * Starts the main window and, if an unexpected exception escapes it, writes the whole
 * inner-exception chain to a trace file before rethrowing. It also reads the installed product
 * version from the local-machine registry, caches it lazily and joins it with the fixed logo text
 * into a user-agent string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

using PELRILOR.Client.Forms;
using PELRILOR.ServerSideComponents;

namespace PELRILOR.Client
{
	static class Program
	{
        internal const string DispatcherUrl = "http://www.velvavel.example/code/Dispatcher.php";
		#region Внутренние переменные
        private static Version _installedVersion;
		#endregion
		#region Основные функции
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // An HBException ends the run quietly, while any other exception is logged and then
            // rethrown.
            try
            {
                Application.Run(new MainWindow());
            }
            catch (HBException)
            {
            }
            catch (Exception ex)
            {
                string trace = String.Empty;
                for (Exception cause = ex; cause != null; cause = cause.InnerException)
                {
                    trace += String.Format("Exception {0}: {1}{2} Stack trace:{2}{3}{2}{2}", cause.GetType().Name, cause.Message, Environment.NewLine, cause.StackTrace);
                }
                // The file goes in the current directory and is named by local time down to the
                // second.
                File.WriteAllText(
                    String.Format(
                        "{0}\\TRACE_{1}.trc",
                        Environment.CurrentDirectory,
                        DateTime.Now.ToString("yyyyMMddHHmmss")),
                    trace);
                throw;
            }
        }

        private static Version _GetInstalledVersion()
        {
            // A missing key, missing value or non-integer value throws here, and any failure
            // yields null.
            try
            {
                string id;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VELVAVEL\HB 2.0"))
                    id = key.GetValue("ProductCode") as string;

                if (id != null)
                {
                    Int32 packed;
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                            String.Format(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}", id)))
                        packed = (Int32)key.GetValue("Version", 0);

                    // Major is the top byte, minor the next byte, build is 0 and revision is the
                    // low 16 bits, so 0x02010005 gives 2.1.0.5.
                    if (packed != 0) return new Version(
                            (packed >> 24) & 0xFF, (packed >> 16) & 0xFF, 0, packed & 0xFFFF);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
		#endregion
		#region Переменные


        public static String Logo
        {
            get { return "HB 2.0"; }
        }

        public static Version InstalledVersion
        {
            get
            {
                // A null result is not cached, so the registry is read again on each access until
                // a version is found.
                if (_installedVersion == null) _installedVersion = _GetInstalledVersion();
                return _installedVersion;
            }
        }

        public static String UserAgent
        {
            // With no installed version this gives "HB 2.0 ()".
            get { return String.Format("{0} ({1})", Logo, InstalledVersion); }
        }
		#endregion

		
	}
}
