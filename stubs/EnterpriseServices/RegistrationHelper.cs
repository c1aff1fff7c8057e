// Stand-in of COM+ registration (System.EnterpriseServices.RegistrationHelper). There is no COM+
// catalog here: installing checks that the assembly exists and names the application to use.
using System.IO;
using System.Reflection;

namespace System.EnterpriseServices
{
    [Flags]
    public enum InstallationFlags { Default = 0, ExpectExistingTypeLib = 1, CreateTargetApplication = 2, FindOrCreateTargetApplication = 4, ReconfigureExistingApplication = 8, ConfigureComponentsOnly = 16, ReportWarningsToConsole = 32, Register = 256, Install = 512, Configure = 1024 }

    public sealed class RegistrationHelper
    {
        /// <summary>
        /// Writes no COM+ catalog or type library and ignores installFlags in this stub, unlike
        /// .NET, which registers and installs the assembly.
        /// </summary>
        public void InstallAssembly(string assembly, ref string application, ref string tlb, InstallationFlags installFlags)
        {
            if (!File.Exists(assembly))
            {
                throw new RegistrationException("Assembly not found: " + assembly);
            }
            if (application == null)
            {
                object[] names = Assembly.LoadFrom(assembly).GetCustomAttributes(typeof(ApplicationNameAttribute), false);
                application = names.Length > 0 ? ((ApplicationNameAttribute)names[0]).Value : Path.GetFileNameWithoutExtension(assembly);
            }
        }

        public void UninstallAssembly(string assembly, string application)
        {
        }
    }

    public sealed class RegistrationException : SystemException
    {
        public RegistrationException(string msg) : base(msg) { }
    }
}
