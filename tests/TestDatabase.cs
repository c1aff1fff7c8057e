using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using PELRILOR.ServerSideComponents.Connection;
using Xunit;

// Every test shares the one registry (MONO_REGISTRY_PATH), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELRILOR.Tests
{
    // A fresh database made by the setup program, as the programs find it.
    public static class TestDatabase
    {
        public static readonly string BuildDir = Path.GetDirectoryName(typeof(TestDatabase).Assembly.Location);

        // A new data folder named in the registry, filled by HB.Ssc.Install.exe.
        public static string Setup()
        {
            string dataDir = Path.Combine(Path.GetTempPath(), "hb-test-" + Guid.NewGuid().ToString("N"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\VELVAVEL\HB 2.0"))
            {
                key.SetValue("data_dir", dataDir);
            }
            Assert.Equal(0, Run("HB.Ssc.Install.exe").ExitCode);
            return dataDir;
        }

        // A new database signed in as ADMIN, with its first user database chosen.
        public static HBConnection Connect()
        {
            Setup();
            HBConnection connection = new HBConnection();
            connection.Open("ADMIN", "admin");
            connection.SetWorkTablespace(connection.GetAvailableTablespace()[0]);
            return connection;
        }

        public static Process Run(string program, string arguments = "")
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(BuildDir, program) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = BuildDir,
            };
            Process process = Process.Start(info);
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process;
        }
    }
}
