using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

// The tests share one registry store, the Worker instance and the display.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MelviRex.Tests
{
    /// <summary>
    /// Starts the built MelviRex.exe as a user does (mono, MONO_IOMAP=all, the display of the test
    /// command), each run in its own HOME (ApplicationData, Desktop, HKCU), HKLM store and working
    /// folder.
    /// </summary>
    internal class MelviRexRun
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "MelviRex.Tests." + Process.GetCurrentProcess().Id);
        /// <summary>ApplicationData of the test process, where the Worker's own paths start.</summary>
        internal static readonly string TestAppData;
        private static readonly string TestUserStore;
        private static readonly string TestMachineStore = Path.Combine(Root, "machine");

        static MelviRexRun()
        {
            // Mono reads MONO_REGISTRY_PATH once, at the first registry use, and HOME at start up:
            // HKLM of this process goes to a folder of its own, HKCU stays below HOME.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestMachineStore);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            TestAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            TestUserStore = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "registry");
        }

        internal readonly string Home;
        internal readonly string Machine;
        internal readonly string Work;
        internal string Output;
        internal string Log;
        internal int ExitCode;

        internal MelviRexRun()
        {
            string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Home = Path.Combine(dir, "home");
            Machine = Path.Combine(dir, "machine");
            Work = Path.Combine(dir, "work");
            Directory.CreateDirectory(Home);
            Directory.CreateDirectory(Work);
        }

        /// <summary>A folder of the Worker (its private path field), in the test process.</summary>
        internal static string WorkerPath(string field)
        {
            return (string)typeof(Worker).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Worker.GetInstance);
        }

        /// <summary>The same Worker folder as the run sees it below its own HOME.</summary>
        internal string RunPath(string field, string name = "")
        {
            string relative = WorkerPath(field).Substring(TestAppData.Length).Replace('\\', '/');
            return Path.Combine(Home + "/.config" + relative, name);
        }

        internal string CreateFile(string field, string name)
        {
            string path = RunPath(field, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, name);
            return path;
        }

        internal static void SetValue(RegistryKey hive, string key, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            using (RegistryKey k = hive.CreateSubKey(key))
            {
                k.SetValue(name, value, kind);
            }
        }

        /// <summary>
        /// Moves what the test wrote with Microsoft.Win32.Registry (closed keys are on disk) from the
        /// test process's stores into this run's HKCU and HKLM stores.
        /// </summary>
        internal void TakeRegistry()
        {
            CopyTree(Path.Combine(TestUserStore, "CurrentUser", "software", "galrotro"),
                     Path.Combine(Home, ".mono", "registry", "CurrentUser", "software", "galrotro"));
            CopyTree(TestMachineStore, Machine);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Galrotro", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
        }

        private static void CopyTree(string from, string to)
        {
            if (!Directory.Exists(from))
                return;
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from))
                CopyTree(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>Whether the run's store on disk still holds a key, or a value of it.</summary>
        internal bool InStore(bool machine, string key, string value = null)
        {
            string dir = machine ? Path.Combine(Machine, "LocalMachine") : Path.Combine(Home, ".mono", "registry", "CurrentUser");
            dir = Path.Combine(dir, key.ToLowerInvariant().Replace('\\', '/'));
            if (value == null)
                return Directory.Exists(dir);
            string values = Path.Combine(dir, "values.xml");
            return File.Exists(values) && File.ReadAllText(values).Contains("name=\"" + value + "\"");
        }

        internal MelviRexRun Start(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelviRex.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = Work;
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Machine;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (Process process = Process.Start(info))
            {
                Output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120000))
                    process.Kill();
                ExitCode = process.ExitCode;
            }
            string logDir = Array.IndexOf(args, "-logpath") is int i && i >= 0 && Directory.Exists(args[i + 1]) ? args[i + 1] : Work;
            string logFile = Directory.GetFiles(logDir, "MelviRex_*.log").OrderBy(f => f).LastOrDefault();
            Log = logFile == null ? string.Empty : File.ReadAllText(logFile);
            return this;
        }
    }
}
