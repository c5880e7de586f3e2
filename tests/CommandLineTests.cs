/*
 * Tests the built executable from outside, each test through a MelviRexRun that owns a fresh home,
 * registry store and working folder. A test seeds files into the Worker's folders as they sit
 * below the run's HOME, and writes registry values into the test process's own stores. It must
 * then call TakeRegistry before Start, because the child process reads only its own stores on
 * disk. Start runs the process with the given arguments and keeps its standard output, exit code
 * and newest log file, which the assertions check along with what is left on disk or in the store.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

namespace MelviRex.Tests
{
    /// <summary>The command line, as a user starts MelviRex.exe from a shell.</summary>
    public class CommandLineTests
    {
        private const string HelpTitle = "MelviRex command line options:";
        private const string Device = @"USB\VID_12D1&PID_1446\0123456789";

        [Fact]
        public void HelpPrintsTheOptionsAndWritesTheLog()
        {
            var run = new MelviRexRun().Start("-help");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains(HelpTitle, run.Output);
            Assert.Contains("-logpath      : Destination of the logfile.", run.Output);
            // No -logpath was given, so Start looks in the working folder. Exactly one file there
            // must match the log name pattern: a four-digit group, two two-digit groups, then
            // three two-digit groups joined by underscores.
            Assert.Single(Directory.GetFiles(run.Work), f => Regex.IsMatch(Path.GetFileName(f), @"^MelviRex_\d{4}-\d\d-\d\d_\d\d_\d\d_\d\d\.log$"));
            Assert.Contains("Cleanup status = Ok", run.Log);
        }

        [Fact]
        public void ParserMistakesPrintTheHelpAndCleanNothing()
        {
            var run = new MelviRexRun();
            // Created before the runs, so a file that still exists after each rejected command
            // line shows that no cleanup began.
            string data = run.CreateFile("userDataDirMisalia", "GalrotroMobileBroadband.mdb");

            run.Start("-nogui", "-bogus", "-data");
            Assert.Contains("Invalid command line option \"-bogus\".", run.Output);
            Assert.Contains(HelpTitle, run.Output);
            Assert.True(File.Exists(data));

            // Without -nogui, the cleanup options are refused and the help is printed.
            run.Start("-data", "-settings");
            Assert.Contains("Please use -nogui option explicitly for sake of consistency.", run.Output);
            Assert.Contains(HelpTitle, run.Output);
            Assert.True(File.Exists(data));
        }

        [Fact]
        public void CleanupRemovesFilesFoldersRegistryAndShortcuts()
        {
            var run = new MelviRexRun();
            // CreateFile maps each Worker folder field into this run's HOME/.config, so these
            // files land where the child process looks.
            foreach (var name in new[] { "GalrotroMobileBroadband.mdb", "GalrotroMobileBroadband.pbk", "MobileBroadbandProfile.XML", "Reporting1.xml" })
                run.CreateFile("userDataDirMisalia", name);
            foreach (var name in new[] { "GalrotroMobileConnect.ldb", "Usage.USG", "SmsProfile.XML" })
                run.CreateFile("userDataDirVmc", name);
            run.CreateFile("logDirMisalia", "a.log");
            run.CreateFile("tempDirVmc", "a.tmp");
            run.CreateFile("dirMisalia", "a.txt");
            Directory.CreateDirectory(Path.Combine(run.Home, "Desktop"));
            string shop = Path.Combine(run.Home, "Desktop", "Shop.url");
            string help = Path.Combine(run.Home, "Desktop", "Help.url");
            File.WriteAllText(shop, "[InternetShortcut]");
            File.WriteAllText(help, "[InternetShortcut]");
            // The test expects both Desktop .url files to be removed, so the names in this value,
            // separated by "; ", stand for Desktop shortcuts.
            MelviRexRun.SetValue(Registry.CurrentUser, @"SOFTWARE\Galrotro\MISALIA", "Shortcuts", "Shop; Help");
            MelviRexRun.SetValue(Registry.CurrentUser, @"SOFTWARE\Galrotro\LRU", "1", "x");
            MelviRexRun.SetValue(Registry.CurrentUser, @"SOFTWARE\Galrotro", "LockingCode", "1234");
            MelviRexRun.SetValue(Registry.CurrentUser, @"SOFTWARE\Galrotro", "Other", "kept");
            MelviRexRun.SetValue(Registry.LocalMachine, @"SOFTWARE\Galrotro\Common", "Path", "x");
            MelviRexRun.SetValue(Registry.LocalMachine, @"SOFTWARE\Galrotro\VMC", "Path", "x");
            // Moves the values set above into the run's stores and deletes them from the test
            // process, which all later tests share.
            run.TakeRegistry();
            // This folder does not exist yet. The single log expected there shows that -logpath
            // creates missing folders.
            string logs = Path.Combine(run.Work, "new", "logs");

            run.Start("-nogui", "-data", "-settings", "-logpath", logs);

            Assert.Equal(0, run.ExitCode);
            Assert.Single(Directory.GetFiles(logs, "MelviRex_*.log"));
            Assert.Contains("Cleanup status = Ok", run.Log);
            // All three Worker folders are removed as a whole, not just the seeded files in them.
            foreach (var field in new[] { "dirGalrotroMisalia", "dirGalrotroVmc", "dirMisalia" })
                Assert.False(Directory.Exists(run.RunPath(field)), field);
            Assert.False(File.Exists(shop));
            Assert.False(File.Exists(help));
            Assert.False(run.InStore(false, @"SOFTWARE\Galrotro\MISALIA"));
            Assert.False(run.InStore(false, @"SOFTWARE\Galrotro\LRU"));
            // Under the root key only the named value goes: LockingCode is removed while Other
            // stays.
            Assert.False(run.InStore(false, @"SOFTWARE\Galrotro", "LockingCode"));
            Assert.True(run.InStore(false, @"SOFTWARE\Galrotro", "Other"));
            Assert.False(run.InStore(true, @"SOFTWARE\Galrotro\Common"));
            Assert.False(run.InStore(true, @"SOFTWARE\Galrotro\VMC"));
        }

        [Fact]
        public void DataAloneKeepsTheSettings()
        {
            var run = new MelviRexRun();
            string data = run.CreateFile("userDataDirVmc", "GalrotroMobileConnect.mdb");
            string report = run.CreateFile("userDataDirVmc", "Reporting7.xml");
            string settings = run.CreateFile("userDataDirVmc", "MobileConnectProfile.XML");
            string usage = run.CreateFile("userDataDirVmc", "Usage.USG");

            // With -data alone, the database and Reporting files go, but the profile XML and
            // Usage.USG stay. The cleanup test removes those only when -settings is also given.
            run.Start("-nogui", "-data");

            Assert.Contains("Cleanup status = Ok", run.Log);
            Assert.False(File.Exists(data));
            Assert.False(File.Exists(report));
            Assert.True(File.Exists(settings));
            Assert.True(File.Exists(usage));
        }

        /// <summary>
        /// Writes a device into the test process's HKLM as two linked entries: a device-class key
        /// whose DeviceInstance and Control ReferenceCount name Device, and the Enum key of that
        /// same instance. With a count of 0 the device is not reported
        /// (DeviceWithoutReferencesIsNoDevice). Callers either hand the entries to a run with
        /// TakeRegistry or read them in-process, as the wizard test does.
        /// </summary>
        internal static void AttachDevice(int referenceCount)
        {
            const string classes = @"SYSTEM\CurrentControlSet\Control\DeviceClasses\{A5DCBF10-6530-11D2-901F-00C04FB951ED}\dongle";
            MelviRexRun.SetValue(Registry.LocalMachine, classes, "DeviceInstance", Device);
            MelviRexRun.SetValue(Registry.LocalMachine, classes + @"\Control", "ReferenceCount", referenceCount, RegistryValueKind.DWord);
            MelviRexRun.SetValue(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Enum\" + Device, "ClassGUID", "{36FC9E60-C465-11CF-8056-444553540000}");
            MelviRexRun.SetValue(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Enum\" + Device, "Service", "USBSTOR");
        }

        [Fact]
        public void AttachedDeviceStopsTheCleanupUnlessForced()
        {
            var run = new MelviRexRun();
            string data = run.CreateFile("userDataDirMisalia", "GalrotroMobileBroadband.mdb");
            AttachDevice(1);
            run.TakeRegistry();

            run.Start("-nogui", "-data", "-settings");
            Assert.True(File.Exists(data));
            Assert.Contains("Cleanup status = Error_DeviceDetected", run.Log);
            // The log lists each detected device with a running number, here entry 1, followed by
            // its state.
            Assert.Matches(@"HUAWEI USBS:\s+1\. " + Regex.Escape(Device) + @"\s+NON CONVERTED", run.Log);

            // The run's store still holds the device from TakeRegistry, so this second start shows
            // that only -force lets the cleanup go ahead.
            run.Start("-nogui", "-data", "-settings", "-force");
            Assert.False(File.Exists(data));
            Assert.Contains("Cleanup status = Ok", run.Log);
        }

        [Fact]
        public void DeviceWithoutReferencesIsNoDevice()
        {
            var run = new MelviRexRun();
            string data = run.CreateFile("userDataDirMisalia", "GalrotroMobileBroadband.mdb");
            AttachDevice(0);
            run.TakeRegistry();

            run.Start("-nogui", "-data");

            Assert.False(File.Exists(data));
            Assert.Contains("NO HUAWEI USBS", run.Log);
            Assert.Contains("Cleanup status = Ok", run.Log);
        }

        [Theory]
        [InlineData(true, "MISALIA or VMC is still installed!")]
        [InlineData(false, "MISALIA has probably been uninstalled!")]
        public void InstalledCheckNeedsTheSetupDirectory(bool folderExists, string logged)
        {
            var run = new MelviRexRun();
            string setup = Path.Combine(run.Work, "setup");
            // SetupDirectory is set in both cases. Only the folder's existence decides which of
            // the two messages is logged.
            if (folderExists)
                Directory.CreateDirectory(setup);
            MelviRexRun.SetValue(Registry.LocalMachine, @"SOFTWARE\Galrotro\MISALIA", "SetupDirectory", setup);
            run.TakeRegistry();

            run.Start("-nogui");

            Assert.Contains(logged, run.Log);
        }

        [Fact]
        public void ExternalDriverToolRunsWithItsArguments()
        {
            var run = new MelviRexRun();
            string tool = Path.Combine(run.Work, "remove.sh");
            // The script writes the arguments it receives into args.txt beside itself, so the test
            // can read what the child passed on.
            File.WriteAllText(tool, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
            // The child starts the script directly, so it must be executable.
            Process.Start("chmod", "+x " + tool).WaitForExit();

            // The path after -driver is the tool, and the remaining arguments go to it unchanged.
            // Here "-x -y" must arrive as written.
            run.Start("-nogui", "-driver", tool, "-x", "-y");
            Assert.Equal("-x -y", File.ReadAllText(Path.Combine(run.Work, "args.txt")).Trim());
            // A tool given by path is left in place, unlike the embedded one.
            Assert.True(File.Exists(tool));
            Assert.Contains("Cleanup status = Ok", run.Log);

            // A missing tool path does not stop the run; it is reported as Error_DeletionDriver in
            // the log.
            run.Start("-nogui", "-driver", Path.Combine(run.Work, "missing.sh"));
            Assert.Contains("Cleanup status = Error_DeletionDriver", run.Log);
        }

        [Fact]
        public void EmbeddedDriverToolRunsAndIsRemoved()
        {
            // With no path after -driver, the embedded tool runs with "-V a". Its output reaches
            // this run's standard output, and no wdkdi.exe remains in the working folder
            // afterwards.
            var run = new MelviRexRun().Start("-nogui", "-driver");

            Assert.Contains("wdkdi stand-in called with: -V a", run.Output);
            Assert.False(File.Exists(Path.Combine(run.Work, "wdkdi.exe")));
            Assert.Contains("Cleanup status = Ok", run.Log);
        }

        [Fact]
        public void LogPathThatCannotBeCreatedFallsBackToTheWorkingFolder()
        {
            var run = new MelviRexRun();
            // A plain file named "plain" makes the folder plain/logs impossible to create.
            File.WriteAllText(Path.Combine(run.Work, "plain"), string.Empty);

            run.Start("-nogui", "-logpath", Path.Combine(run.Work, "plain", "logs"));

            // The log then falls back to the working folder, where Start also looks, because the
            // given path does not exist. The failure message is the first line of that log, and
            // the cleanup still completes.
            Assert.StartsWith("Can't create logfile directory", run.Log);
            Assert.Contains("Cleanup status = Ok", run.Log);
        }
    }
}
