using System;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Reflection;
using System.Configuration.Install;
using System.Security.AccessControl;
using Microsoft.Win32;
using COMAdmin;
using System.EnterpriseServices;

namespace PELRILOR.ServerSideComponents
{
    /// <summary>
    /// Установщик серверных COM+ компонентов.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.ComponentModel.RunInstaller(true)]
    public class HBInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Файловый поток протокола установки.
        /// </summary>
        FileStream _log_stream;

        /// <summary>
        /// Средство записи в протокол установки.
        /// </summary>
        StreamWriter _log_writer;

        /// <summary>
        /// Обязательный для VS 2002 Installer этот объект, который не используется.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Конструктор. В нем открывается файл, в который записываются все
        /// сообщения.
        /// </summary>
        public HBInstaller()
            : base()
        {
            // InitializeComponent runs before the log file is opened, so components exists even
            // when the log cannot be created.
            InitializeComponent();
            try
            {
                // File.Create truncates any earlier log, so each run starts a fresh file. If
                // creation throws an IOException, _log_writer stays null and every later
                // _LogMessage call writes nothing.
                _log_stream = File.Create(@"C:\HB 2.0 install.log");
                _log_writer = new StreamWriter(_log_stream);
                _LogMessage(string.Format("{0} {1}",
                    DateTime.Now.ToLongDateString(), 
                    DateTime.Now.ToLongTimeString()));
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Что нужно сделать после инсталляции.
        /// Точка входа.
        /// </summary>
        /// <param name="savedState">Набор записи регистрационных параметров.</param>
        protected override void OnAfterInstall(IDictionary savedState)
        {
            // The base call runs first, so handlers of the installer's AfterInstall event run
            // before COM+ registration.
            base.OnAfterInstall(savedState);
            try
            {
                // идентификационные данные сервиса
                string identity = @"NT AUTHORITY\NetworkService";
                // пароль
                string passw = string.Empty;

                OperatingSystem os = System.Environment.OSVersion;
                // Only the NT family is accepted. The exception is logged and rethrown by the
                // catch below, which fails the install.
                if (os.Platform != PlatformID.Win32NT)
                {
                    throw new HBException(@"Данная платформа не поддерживается!");
                }

                _LogMessage(@"Регистрация COM+ компонентов...");

                RegistrationHelper registration = new RegistrationHelper();
                string strApplication = null;
                // One null variable is passed as both the application and the type library
                // argument, so both take their defaults from the assembly. CreateTargetApplication
                // creates the COM+ application when it is absent.
                registration.InstallAssembly(Context.Parameters["assemblypath"],
                    ref strApplication, ref strApplication, InstallationFlags.CreateTargetApplication);

                _LogMessage("OK.");

                COMAdminCatalog catalog = new COMAdminCatalog();
                // The COM+ application name comes from the assembly's ApplicationNameAttribute.
                // Index [0] throws when the attribute is absent, and that aborts the install
                // through the catch.
                string application_name = ((ApplicationNameAttribute)this.GetType().Assembly.
                    GetCustomAttributes(typeof(ApplicationNameAttribute), false)[0]).Value;

                // настройка параметров идентификации компонентов
                if (os.Version >= new Version(5, 2))
                {
                    _LogMessage(@"Настройка параметров идентификации COM+ компонентов...");

                    // Populate must run before Count and indexing reflect the catalog. Only the
                    // first application whose name matches exactly is changed.
                    ICatalogCollection apps = (ICatalogCollection)catalog.GetCollection("Applications");
                    apps.Populate();
                    for (int i = 0; i < apps.Count; i++)
                    {
                        ICatalogObject app = (ICatalogObject)apps[i];
                        if (app.Name.Equals(application_name))
                        {
                            // The identity is set for the whole application, so every component in
                            // it runs under this account.
                            app.set_Value("Identity", identity);
                            app.set_Value("Password", passw);
                            apps.SaveChanges();
                            break;
                        }
                    }

                    _LogMessage("OK.");
                }

                // получени каталога исходных данных
                string data_dir = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\VELVAVEL\HB 2.0", "data_dir", null) ??
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\VELVAVEL\HB 2.0";

                // настройка параметров доступа файловой системей
                if (os.Version >= new Version(5, 2))
                {
                    _LogMessage(@"Настройка прав доступа файловой системы...");

                    // The same account gets full control of the data folder, inherited by all
                    // subfolders and files, so the components can open the database files there.
                    // If the folder does not exist, the install aborts.
                    DirectoryInfo dir_info = new DirectoryInfo(data_dir);
                    DirectorySecurity dir_sec = dir_info.GetAccessControl();
                    dir_sec.AddAccessRule(new FileSystemAccessRule(identity, FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None, AccessControlType.Allow));
                    dir_info.SetAccessControl(dir_sec);

                    _LogMessage("OK.");
                }

                // установка пользовательского интерфейса
                Process process = new Process();
                // The working directory is the folder holding this assembly, cut at the last
                // backslash. HB.Ssc.Install.exe must sit beside the assembly.
                process.StartInfo.WorkingDirectory = this.GetType().Assembly.Location.Substring(0,
                    this.GetType().Assembly.Location.LastIndexOf('\\'));
                process.StartInfo.FileName = process.StartInfo.WorkingDirectory + @"\HB.Ssc.Install.exe";
                process.StartInfo.UseShellExecute = false;                          // не создавать окно для процесса
                process.StartInfo.RedirectStandardOutput = true;                    // перехватить информацию из консольного окна
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;          // окно для вывода информации из консоли не создавать
                process.Start();
                // The child's output is decoded as code page 866 and written to the log in one
                // piece. It is read to the end before the wait, so a full pipe cannot block the
                // child.
                _LogMessage(new StreamReader(process.StandardOutput.BaseStream, Encoding.GetEncoding(866)).ReadToEnd());
                process.WaitForExit();
                // Stopping the running application means the next activation starts it with the
                // identity set above.
                catalog.ShutdownApplication(application_name);
            }
            catch (Exception ex)
            {
                // The whole exception chain is logged, then rethrown so the installer sees the
                // failure and rolls back.
                _ExceptionWriter(ex);
                throw;
            }
        }

        /// <summary>
        /// Every failure here is swallowed, so uninstall always runs to the end. _uninstall has
        /// already logged the error, and "OK" is written even after a failure.
        /// </summary>
        protected override void OnAfterUninstall(IDictionary savedState)
        {
            try
            {
                _LogMessage("Удаление регистрации COM+ компонентов...");
                base.OnAfterUninstall(savedState);
                _uninstall();
            }
            catch (Exception)
            {
            }
            _LogMessage("ОК.");
        }

        /// <summary>
        /// Что нужно сделать после отката устоновки.
        /// </summary>
        /// <param name="savedState">Набор записи регистрационных параметров.</param>
        protected override void OnAfterRollback(IDictionary savedState)
        {
            // Rollback removes the registration the same way. Errors are ignored because the
            // failure may have come before anything was registered.
            base.OnAfterRollback(savedState);
            _LogMessage(@"Откат регистрации COM+ компонентов...");
            try
            {
                _uninstall();
            }
            catch
            {
            }
            _LogMessage("ОК.");
        }

        /// <summary>
        /// Удаление регистрации COM+ компонентов.
        /// </summary>
        private void _uninstall()
        {
            try
            {
                // The name lookup matches OnAfterInstall, so removal targets the application that
                // install created.
                string application_name = ((ApplicationNameAttribute)this.GetType().Assembly.
                    GetCustomAttributes(typeof(ApplicationNameAttribute), false)[0]).Value;

                RegistrationHelper registration = new RegistrationHelper();
                registration.UninstallAssembly(Context.Parameters["assemblypath"], application_name);
            }
            catch (Exception ex)
            {
                _ExceptionWriter(ex);
                throw;
            }
        }

        /// <summary>
        /// Запись информации в протокол установки серверных компонентов.
        /// </summary>
        /// <param name="message">Сообщение для записи в протокол установки.</param>
        private void _LogMessage(string message)
        {
            try
            {
                // The writer is null when the log file could not be created, and logging is then a
                // no-op.
                if (_log_writer != null)
                {
                    _log_writer.WriteLine(message);
                    // Flushing after each line keeps the log complete if the process ends
                    // abruptly.
                    _log_writer.Flush();
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Запись информации об исключительной ситуации в протокол
        /// установки серверных компонентов..
        /// </summary>
        /// <param name="ex">Объект исключения.</param>
        private void _ExceptionWriter(Exception ex)
        {
            _LogMessage("Трассировка исключения:");
            // One line per level, outermost first, following InnerException to the end.
            for (Exception current_ex = ex; current_ex != null; current_ex = current_ex.InnerException)
            {
                _LogMessage(string.Format("{0}: {1}", current_ex.GetType().FullName, current_ex.Message));
            }

            _LogMessage("Трассировка стека:");
            // Only the outermost exception's stack trace is written.
            _LogMessage(ex.StackTrace);
        }

        /// <summary>
        /// Deconstructor. Close opened file.
        /// </summary>
        /// <param name="disposing">for programmer</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            // The writer is disposed before the stream it wraps. Disposing a FileStream a second
            // time does nothing.
            if (disposing && _log_writer != null)
            {
                _log_writer.Dispose();
            }
            if (disposing && _log_stream != null)
            {
                _log_stream.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
