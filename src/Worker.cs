/*
 * Removes a user's leftover MISALIA and VMC data after uninstall: data and settings files, AppData
 * folders, log and temp folders, registry keys and values, shortcuts, and optionally the device
 * driver. StateProgressScreen runs the whole sequence on a BackgroundWorker; each step's failure
 * is ORed into a ControllerStatus flag set that becomes the worker's result and reaches
 * subscribers through cleanupDone. When a Gui has been attached with SetGui, each step moves its
 * progress bar to a quarter mark and short pauses are inserted between steps; without one, the
 * same steps run with no progress and no pauses. All deletions go through a few helpers that treat
 * a missing file, folder, key or value as success and only report false when something present
 * could not be removed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using MelviRex.Properties;

namespace MelviRex {
    /// <summary>
    /// Used as a process-wide single instance: the background step code calls through the static
    /// myWorker, so it should be obtained via GetInstance rather than constructed directly.
    /// </summary>
    internal class Worker {
        const string strRegKeySoftwareGalrotro            = @"SOFTWARE\Galrotro";
        const string strRegKeySoftwareGalrotroMisalia         = @"SOFTWARE\Galrotro\MISALIA";
        const string strRegKeySoftwareGalrotroVmc         = @"SOFTWARE\Galrotro\VMC";
        const string strRegKeySoftwareGalrotroCommon      = @"SOFTWARE\Galrotro\Common";
        const string strRegKeySoftwareGalrotroWwansdk     = @"SOFTWARE\Galrotro\WwanSdk";
        const string strRegKeySoftwareGalrotroLru         = @"SOFTWARE\Galrotro\LRU";
        const string strRegKeySoftwareGalrotroMarketSegments = @"SOFTWARE\Galrotro\MarketSegments";
        const string strRegKeyShortcuts                   = "Shortcuts";

        /// <summary>
        /// Created lazily by GetInstance on first access and returned on every later access.
        /// </summary>
        private static Worker myWorker;
        private Gui myGui;
        /// <summary>
        /// Baseline progress-bar value captured at the first quarter step; later fractions are
        /// measured from it toward the bar's maximum.
        /// </summary>
        private int initialProgressBarValue;
        /// <summary>
        /// Raised when the background run finishes; handlers receive the
        /// RunWorkerCompletedEventArgs, whose Result holds the combined ControllerStatus.
        /// </summary>
        internal event EventHandler cleanupDone;
        internal static Worker GetInstance {
            get {
                if (myWorker == null) {
                    myWorker = new Worker();
                }
                return myWorker;
            }
        }

        /// <summary>
        /// A null Gui means headless operation: progress updates return 0, SlowDown doesn't sleep,
        /// and an external driver tool from the command line may be used.
        /// </summary>
        internal void SetGui(Gui myGui) {
            Logger.WriteLine(string.Empty);
            this.myGui = myGui;
        }

        /// <summary>
        /// Returns true when InstallationChecker no longer reports MISALIA as installed, false
        /// otherwise; it only reads state and deletes nothing.
        /// </summary>
        internal bool MisaliaUninstalledCheck() {
            Logger.WriteLine(string.Empty);
            // uninstallation succeeded, if MISALIA is not installed
            if (!InstallationChecker.CheckMisaliaIsInstalled()) {
                Logger.WriteLine("MISALIA has probably been uninstalled!");
                return true;
            } else {
                Logger.WriteLine("MISALIA or VMC is still installed!");
                return false;
            }
        }

        /// <summary>
        /// Returns false both when detection reports its error flag and when it throws; only a
        /// clean detection run passes its found/not-found answer through.
        /// </summary>
        internal bool DeviceCheck() {
            try {
                Logger.WriteLine(string.Empty);
                var deviceFound = DeviceDetection.StartDeviceDetection(out var error);
                if (error) {
                    Logger.WriteLine("DeviceCheck: The device detection failed!");
                    return false;
                }
                Logger.WriteLine("DeviceCheck: Device found = " + deviceFound);
                return deviceFound;
            } catch (Exception e) {
                Logger.WriteLine("DeviceCheck: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns immediately; the cleanup runs on a thread-pool thread, and completion is
        /// signalled only through cleanupDone. cmdArgs is handed to DoWork as e.Argument.
        /// </summary>
        internal void StateProgressScreen(InputArguments cmdArgs) {
            Logger.WriteLine(string.Empty);
            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += StateProgressScreenAsync;
            worker.RunWorkerCompleted += StateProgressScreenAsync_RunWorkerCompleted;
            worker.RunWorkerAsync(cmdArgs);
        }

        /// <summary>
        /// Runs the steps in a fixed order and never stops early: each failure only adds its flag,
        /// so one result can carry several errors, e.g. Error_DeletionSettings |
        /// Error_DeletionDriver. If this method throws, BackgroundWorker puts the exception in the
        /// completed event's Error and Result is not usable.
        /// </summary>
        private void StateProgressScreenAsync(object sender, DoWorkEventArgs e) {
            Logger.WriteLine(string.Empty);
            var args = (InputArguments)e.Argument;
            // Starts as Ok and only gains error bits, so Ok at the end means no step reported
            // failure.
            var controllerStatus = ControllerStatus.Ok;
            #region FilesOfTypeData
            // delete user data (binary files .MDB, .PBK, or .LDB) (order is important!)
            if (args.data) {
                var retVal = myWorker.DeleteUserData();
                if(!retVal) {
                    controllerStatus |= ControllerStatus.Error_DeletionData;
                }
            }
            #endregion
            SlowDown();
            #region FilesOfTypeSettings
            // delete settings (XML-files)    (order is important!)
            if (args.settings) {
                var retVal = myWorker.DeleteUserSettings();
                if(!retVal) {
                    controllerStatus |= ControllerStatus.Error_DeletionSettings;
                }
            }
            #endregion
            SlowDown();
            #region DirectoryOfTypeData
            // delete Galrotro\Galrotro Mobile Connect\UserData
            // delete Galrotro\Galrotro Mobile Broadband\UserData
            if (args.data && args.settings) {
                var userDataFoldersCanBeDeleted = myWorker.DeleteUserDataFolder();
                if (!userDataFoldersCanBeDeleted) {
                    controllerStatus |= ControllerStatus.Error_DeletionUserDataDirectory;
                }
            #endregion
                #region DirectoryOfTypeGalrotroMISALIA
                // delete AppData\Roaming\Galrotro\Galrotro Mobile Broadband
                // delete AppData\Roaming\Galrotro\Galrotro Mobile Connect
                var galrotroAppdataFoldersCanBeDeleted = myWorker.DeleteAppdataRoamingGalrotroMisaliaVmcFolder();
                if (!galrotroAppdataFoldersCanBeDeleted) {
                    controllerStatus |= ControllerStatus.Error_DeletionAppdataRoamingGalrotroMisaliaVmcDirectory;
                }
                #endregion
                #region DirectoryOfTypeMISALIA
                // delete AppData\Roaming\Galrotro Mobile Broadband
                // delete AppData\Roaming\Galrotro Mobile Connect
                var appdataFoldersCanBeDeleted = myWorker.DeleteAppdataRoamingMisaliaVmcFolder();
                if (!appdataFoldersCanBeDeleted) {
                    controllerStatus |= ControllerStatus.Error_DeletionAppdataRoamingMisaliaVmcDirectory;
                }
            }
            #endregion
            #region MiscItems
            // delete other stuff (log-folder, temp-folder, reporting, registry, etc.)
            var miscItemsCanBeDeleted = myWorker.DeleteMiscellaneous();
            if (!miscItemsCanBeDeleted) {
                controllerStatus |= ControllerStatus.Error_DeletionMiscellaneous;
            }
            #endregion
            SlowDown();
            #region Driver
            // delete driver
            if (args.driver) {
                string toolName;
                string toolArgs;
                // embedded driver-removal tool will be used or intended to use?
                if (myGui == null && !args.driverCmdLineParams.Equals(string.Empty)) {
                    Logger.WriteLine("Using specified external driver removal tool.");
                    // get args...
                    var firstBlank = args.driverCmdLineParams.IndexOf(" ");
                    if (firstBlank < 0) {
                        toolName = args.driverCmdLineParams.Trim();
                        toolArgs = string.Empty;
                    } else {
                        toolName = args.driverCmdLineParams.Substring(0, firstBlank).Trim();
                        toolArgs = args.driverCmdLineParams.Substring(firstBlank, args.driverCmdLineParams.Length - firstBlank).Trim();
                    }
                } else {
                    Logger.WriteLine("Use embedded driver removal tool.");
                    // create tool first...
                    var file = Resources.wdkdi;
                    toolName = "wdkdi.exe";
                    // The relative name writes the tool into the current working directory;
                    // DeleteDriver later finds and deletes it by the same relative name.
                    System.IO.File.WriteAllBytes(toolName, file);
                    // Tells DeleteDriver to delete the extracted tool after it finishes, so an
                    // external tool given on the command line is left in place.
                    usingInternalDriverTool = true;
                    toolArgs = "-V a";
                }
                var driverCanBeDeleted = myWorker.DeleteDriver(toolName, toolArgs);
                if (!driverCanBeDeleted) {
                    controllerStatus |= ControllerStatus.Error_DeletionDriver;
                }
            }
            #endregion
            // Completes the last quarter of the progress bar, also in runs where the driver step
            // was skipped.
            GuiProgressBarIncreaseFractional(4, 4);
            SlowDown();
            e.Result = controllerStatus;
        }

        /// <summary>
        /// Pauses only when a Gui is attached; since it runs on the background thread the window
        /// stays responsive during the 750 ms wait.
        /// </summary>
        private void SlowDown() {
            if (myGui != null) {
                System.Threading.Thread.Sleep(750);
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context captured when RunWorkerAsync
        /// was called, which is the UI thread when started from the form.
        /// </summary>
        private void StateProgressScreenAsync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            Logger.WriteLine(string.Empty);
            if (cleanupDone != null) {
                cleanupDone(this, e);
            }
        }

        /// <summary>
        /// Deletes the database and phonebook files of both products; a file that isn't there
        /// counts as success. Moves the progress bar to the first quarter, which also records the
        /// baseline used by later quarters.
        /// </summary>
        private bool DeleteUserData() {
            Logger.WriteLine(string.Empty);
            var success = true;
            try {
                success &= DeleteFile(userDataDirMisalia + Path.DirectorySeparatorChar + "GalrotroMobileBroadband.mdb");
                success &= DeleteFile(userDataDirMisalia + Path.DirectorySeparatorChar + "GalrotroMobileBroadband.pbk");
                success &= DeleteFile(userDataDirVmc + Path.DirectorySeparatorChar + "GalrotroMobileConnect.ldb");
                success &= DeleteFile(userDataDirVmc + Path.DirectorySeparatorChar + "GalrotroMobileConnect.mdb");
                success &= DeleteFile(userDataDirVmc + Path.DirectorySeparatorChar + "GalrotroMobileConnect.pbk"); 
            } catch (Exception e) {
                success = false;
                Logger.WriteLine(e.ToString());
            }
            GuiProgressBarIncreaseFractional(1, 4);
            return success;
        }

        /// <summary>
        /// Same pattern as DeleteUserData for the XML profiles and the usage file; moves the
        /// progress bar to the half-way mark.
        /// </summary>
        private bool DeleteUserSettings() {
            Logger.WriteLine(string.Empty);
            var success = true;
            try {
                // settings files of MISALIA
                success &= DeleteFile(userDataDirMisalia + Path.DirectorySeparatorChar + "MobileBroadbandProfile.XML");
                success &= DeleteFile(userDataDirMisalia + Path.DirectorySeparatorChar + "SmsProfile.XML");
                // settings files of VMC
                success &= DeleteFile(userDataDirVmc + Path.DirectorySeparatorChar + "MobileConnectProfile.XML");
                success &= DeleteFile(userDataDirVmc + Path.DirectorySeparatorChar + "SmsProfile.XML");
                success &= DeleteFile(userDataDirVmc + Path.DirectorySeparatorChar + "WindowsSettingsMobileConnect.XML");
                success &= DeleteFile(userDataDirVmc + Path.DirectorySeparatorChar + "WindowsSettingsSMS.XML");
                success &= DeleteFile(userDataDirVmc + Path.DirectorySeparatorChar + "Usage.USG");
            } catch (Exception e) {
                success = false;
                Logger.WriteLine(e.ToString());
            }
            GuiProgressBarIncreaseFractional(2, 4);
            return success;
        }

        /// <summary>
        /// These paths are built once, when the instance is created, from the current user's
        /// roaming ApplicationData folder, so they refer to the user running the process.
        /// </summary>
        private String dirMisalia               = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Vodafone Mobile Broadband";
        private String dirGalrotroMisalia       = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Vodafone\Galrotro Mobile Broadband";
        private String logDirMisalia            = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Vodafone\Galrotro Mobile Broadband\Log";
        private String tempDirMisalia           = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Vodafone\Galrotro Mobile Broadband\Temp";
        private String userDataDirMisalia       = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Vodafone\Galrotro Mobile Broadband\UserData";
        private String dirVmc               = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Vodafone Mobile Connect";
        private String dirGalrotroVmc       = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Vodafone\Galrotro Mobile Connect";
        private String logDirVmc            = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Vodafone\Galrotro Mobile Connect\Log";
        private String tempDirVmc           = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Vodafone\Galrotro Mobile Connect\Temp";
        private String userDataDirVmc       = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Vodafone\Galrotro Mobile Connect\UserData";

        /// <summary>
        /// Both folders are always attempted; the result is false if either could not be removed.
        /// </summary>
        private bool DeleteUserDataFolder() {
            Logger.WriteLine(string.Empty);
            var success = true;
            success &= DeleteDirectory(userDataDirMisalia);
            success &= DeleteDirectory(userDataDirVmc);
            return success;
        }

        /// <summary>
        /// Removes the per-product folders under the vendor folder, including any remaining Log,
        /// Temp and UserData subfolders.
        /// </summary>
        private bool DeleteAppdataRoamingGalrotroMisaliaVmcFolder() {
            Logger.WriteLine(string.Empty);
            var retVal = true;
            retVal &= DeleteDirectory(dirGalrotroMisalia);
            retVal &= DeleteDirectory(dirGalrotroVmc);
            return retVal;
        }

        /// <summary>
        /// Removes the folders that sit directly under ApplicationData, outside the vendor folder.
        /// </summary>
        private bool DeleteAppdataRoamingMisaliaVmcFolder() {
            Logger.WriteLine(string.Empty);
            var retVal = true;
            retVal &= DeleteDirectory(dirMisalia);
            retVal &= DeleteDirectory(dirVmc);
            return retVal;
        }

        /// <summary>
        /// Only the file/folder group and the two registry groups affect the return value; the
        /// shortcut, Program Files and CommonApplicationData deletions below are attempted but
        /// their results are ignored.
        /// </summary>
        private bool DeleteMiscellaneous() {
            Logger.WriteLine(string.Empty);
            var retVal = true;
            // The shortcut names are read before the HKCU MISALIA key is deleted below. Read after it,
            // the list would always be empty.
            var shortcuts = GetShortcuts();
            try {
                /////////////////////////////////////////////////////
                // file and folder
                /////////////////////////////////////////////////////
                retVal &= DeleteFiles(userDataDirMisalia, "Reporting*.xml");
                retVal &= DeleteFile(  userDataDirMisalia + Path.DirectorySeparatorChar + "SpecificConflictingApplications.xml");
                retVal &= DeleteDirectory(   logDirMisalia);
                retVal &= DeleteDirectory(  tempDirMisalia);
                retVal &= DeleteFiles(userDataDirVmc, "Reporting*.xml");
                retVal &= DeleteFile(  userDataDirVmc + Path.DirectorySeparatorChar + "SpecificConflictingApplications.xml");
                retVal &= DeleteDirectory(   logDirVmc);
                retVal &= DeleteDirectory(  tempDirVmc);
            } catch (Exception e) {
                retVal = false;
                Logger.WriteLine(e.ToString());
            }
            /////////////////////////////////////////////////////
            // registry
            /////////////////////////////////////////////////////
            try {
                // HKCU keys are removed as whole trees, while under the parent SOFTWARE key only
                // the listed values are removed, so the parent key and any other values in it
                // stay.
                retVal &= DeleteRegistryKey(Registry.CurrentUser, strRegKeySoftwareGalrotroMisalia);
                retVal &= DeleteRegistryKey(Registry.CurrentUser, strRegKeySoftwareGalrotroWwansdk);
                retVal &= DeleteRegistryKey(Registry.CurrentUser, strRegKeySoftwareGalrotroLru);
                retVal &= DeleteRegistryKey(Registry.CurrentUser, strRegKeySoftwareGalrotroMarketSegments);

                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "ConfAppsModeStatus");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "DeviceAccess");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "DevRemoved");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "LockingCode");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "LogDirectory");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "MobileConnectStartMode");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "OemDetermined");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "ReportingCurrentToSendNumber");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "ReportingLastSentNumber");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "ReportingSent");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "SetupTime");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "UserAccount");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "VF_COUNTRY");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "VF_DisplayLocalNumber");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "VF_OEMID");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "VF_PHONE_PREFIX");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "VF_PLMN");
                retVal &= DeleteRegistryValue(Registry.CurrentUser, strRegKeySoftwareGalrotro, "VF_TRUNK_PREFIX");
            } catch (Exception e) {
                retVal = false;
                Logger.WriteLine("Error when deleting registry keys of HKCU!" + Environment.NewLine + e.ToString());
            }
            try {
                // HKLM changes usually need administrative rights; any exception here is caught,
                // logged and turns the result to false without stopping the later steps.
                retVal &= DeleteRegistryKey(Registry.LocalMachine, strRegKeySoftwareGalrotroCommon);
                retVal &= DeleteRegistryKey(Registry.LocalMachine, strRegKeySoftwareGalrotroMisalia);
                retVal &= DeleteRegistryKey(Registry.LocalMachine, strRegKeySoftwareGalrotroVmc);
                retVal &= DeleteRegistryKey(Registry.LocalMachine, strRegKeySoftwareGalrotroWwansdk);
            } catch (Exception e) {
                retVal = false;
                Logger.WriteLine("Error when deleting registry keys of HKLM!" + Environment.NewLine + e.ToString());
            }
            /////////////////////////////////////////////////////
            // shortcuts on desktop, in programs, and favorites
            /////////////////////////////////////////////////////
            DeleteFile(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)    + Path.DirectorySeparatorChar + "Galrotro Videothek.url");
            DeleteFile(Environment.GetFolderPath(Environment.SpecialFolder.Programs)   + Path.DirectorySeparatorChar + "Galrotro Videothek.url");
            DeleteFile(Environment.GetFolderPath(Environment.SpecialFolder.Favorites)  + Path.DirectorySeparatorChar + "Galrotro Videothek.url");
            // Names are trimmed before use, so a stored list "A; B" deletes "A.url" and "B.url" in
            // each of the three folders.
            foreach (var shortcut in shortcuts) {
                // delete SubscriberShortcuts
                DeleteFile(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + Path.DirectorySeparatorChar + shortcut.Trim() + ".url");
                DeleteFile(Environment.GetFolderPath(Environment.SpecialFolder.Programs)   + Path.DirectorySeparatorChar + shortcut.Trim() + ".url");
                DeleteFile(Environment.GetFolderPath(Environment.SpecialFolder.Favorites)  + Path.DirectorySeparatorChar + shortcut.Trim() + ".url");
            }
            /////////////////////////////////////////////////////
            // empty folders of Program Files
            /////////////////////////////////////////////////////
            DeleteDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + Path.DirectorySeparatorChar + "Galrotro" + Path.DirectorySeparatorChar + "Galrotro Mobile Broadband");
            DeleteDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + Path.DirectorySeparatorChar + "Galrotro" + Path.DirectorySeparatorChar + "Galrotro Mobile Connect");
            // The x86 path is formed by appending " (x86)" to the ProgramFiles folder, e.g.
            // "C:\Program Files" becomes "C:\Program Files (x86)".
            DeleteDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + " (x86)" + Path.DirectorySeparatorChar + "Galrotro" + Path.DirectorySeparatorChar + "Galrotro Mobile Broadband");
            DeleteDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + " (x86)" + Path.DirectorySeparatorChar + "Galrotro" + Path.DirectorySeparatorChar + "Galrotro Mobile Connect");

            DeleteDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Vodafone" + Path.DirectorySeparatorChar + "Log");
            DeleteFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Vodafone" + Path.DirectorySeparatorChar + "ConflictingApplications.xml");
            DeleteFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Vodafone" + Path.DirectorySeparatorChar + "ServiceSettings.xml");
            // Moves the progress bar to the three-quarter mark.
            GuiProgressBarIncreaseFractional(3, 4);
            return retVal;
        }

        /// <summary>
        /// Set by the driver step when it extracts the embedded tool; checked after the tool exits
        /// to decide whether to delete it.
        /// </summary>
        private bool usingInternalDriverTool = false;
        /// <summary>
        /// Returns false only if the tool file is missing or fails to start; once started, the
        /// tool's exit code is not inspected, so true means it ran and ended.
        /// </summary>
        private bool DeleteDriver(string toolName, string toolArgs) {
            Logger.WriteLine(string.Empty);
            ProcessStartInfo startInfo;
            if (File.Exists(toolName)) {
                startInfo = new ProcessStartInfo(toolName, toolArgs);
                // With shell execute the tool is started through the Windows shell rather than
                // directly.
                startInfo.UseShellExecute = true;
            } else {
                Logger.WriteLine("Driver removal tool " + toolName + " not found!");
                return false;
            }
            Process myProcess = null;
            try {
                Logger.WriteLine("Starting " + startInfo.FileName + " ...");
                myProcess = Process.Start(startInfo);
            } catch (Exception e) {
                Logger.WriteLine(e.ToString());
                return false;
            }
            // Process.Start may return null when no new process was started; then there is nothing
            // to wait for.
            if (myProcess != null) {
                // Blocks the background thread in one-second waits until the tool exits; there is
                // no timeout.
                do {
                    // wait for process to finish
                } while (!myProcess.WaitForExit(1000));
            }
            // delete driver-removal tool
            if (usingInternalDriverTool) {
                DeleteFile(startInfo.FileName);
            }
            return true;
        }

        /// <summary>
        /// Sets the bar to baseline + (maximum - baseline) * numerator / denominator, truncated to
        /// int. With maximum 100 and baseline 20: 1/4 gives 40, 2/4 gives 60, 3/4 gives 80, 4/4
        /// gives 100. Returns the bar's new value, or 0 without a Gui.
        /// </summary>
        private int GuiProgressBarIncreaseFractional(uint numerator, uint denominator) {
            Logger.WriteLine(numerator.ToString() + ", " + denominator.ToString());

            if (myGui == null) {
                return 0;
            }
            // A zero numerator or denominator changes nothing and just reports the current value.
            if (numerator == 0 || denominator == 0) {
                return myGui.GetProgressBarValue();
            }
            // Only the 1/4 call records the baseline; if the data step is skipped, later fractions
            // use the value stored earlier, which is 0 on a fresh instance.
            if (numerator == 1) {
                initialProgressBarValue = myGui.GetProgressBarValue();
            }
            // The cast truncates: a span of 81 at 3/4 is 60.75 and becomes 60.
            var progressValue = (int)((myGui.GetProgressBarMaximum() - initialProgressBarValue) * ((double)numerator / denominator));
            if (myGui != null) {
                myGui.SetProgressBarValue(initialProgressBarValue + progressValue);
                return myGui.GetProgressBarValue();
            }
            return 0;
        }

        /// <summary>
        /// Opens the key read-only just to test existence and closes it before DeleteSubKeyTree,
        /// which removes the key with all subkeys. A missing key is logged and counts as success.
        /// </summary>
        private bool DeleteRegistryKey(RegistryKey hk, String subKeyTree) {
            var success = true;
            var key = hk.OpenSubKey(subKeyTree);
            if (key != null) { 
                key.Close();
                try {
                    hk.DeleteSubKeyTree(subKeyTree);
                    Logger.WriteLine("Deleted      : " + hk.ToString() + @"\" + subKeyTree);
                } catch (Exception e) {
                    success = false;
                    Logger.WriteLine("Can't delete : " + hk.ToString() + @"\" + subKeyTree + Environment.NewLine + e.ToString());
                }
            } else {
                Logger.WriteLine("Can't find   : " + hk.ToString() + @"\" + subKeyTree);
            }
            return success;
        }

        /// <summary>
        /// Opens the key writable because DeleteValue needs write access. A missing key or missing
        /// value counts as success; only an exception, such as denied access, returns false.
        /// </summary>
        private bool DeleteRegistryValue(RegistryKey hk, String subkey, String value) {
            var success = true;
            try {
                // The using disposes the opened key after the if statement below, whether or not
                // it is null.
                using (var rk = hk.OpenSubKey(subkey, true))
                if (rk != null) {
                    // Checking first means DeleteValue, told to throw when the value is missing,
                    // only runs on a value that exists.
                    if (rk.GetValue(value, null) != null) {
                        rk.DeleteValue(value, true);
                        Logger.WriteLine("Deleted      : " + hk.ToString() + @"\" + value);
                    } else {
                        Logger.WriteLine("Can't find   : " + hk.ToString() + @"\" + value);
                    }
                }
            } catch (Exception e) {
                success = false;
                Logger.WriteLine("Can't delete : " + hk.ToString() + @"\" + value + Environment.NewLine + e.ToString());
            }
            return success;
        }

        /// <summary>
        /// Returns false only when an existing file could not be deleted; a missing path is logged
        /// as not found and counts as success.
        /// </summary>
        private bool DeleteFile(String targetFile) {
            var success = true;
            if (File.Exists(targetFile)) {
                try {
                    File.Delete(targetFile);
                    Logger.WriteLine("Deleted      : " + targetFile);
                } catch {
                    success = false;
                    Logger.WriteLine("Can't delete : " + targetFile);
                }
            } else {
                Logger.WriteLine("Can't find   : " + targetFile);
            }
            return success;
        }

        /// <summary>
        /// Matches files in the folder itself only, not in subfolders, e.g. "Reporting*.xml"
        /// matches "Reporting1.xml". A missing folder or no matches gives true.
        /// </summary>
        private bool DeleteFiles(String path, String searchPattern) {
            var success = true;
            if (Directory.Exists(path)) {
                var files = Directory.GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
                foreach (var file in files) {
                    success &= DeleteFile(file);
                }
            }
            return success;
        }

        /// <summary>
        /// Deletes depth-first: files are made Normal first so read-only ones can be removed, then
        /// each subfolder is emptied and removed, then the folder itself.
        /// </summary>
        private bool DeleteDirectory(String targetDir) {
            var success = true;
            if (Directory.Exists(targetDir)) {
                var files = Directory.GetFiles(targetDir);
                var directories = Directory.GetDirectories(targetDir);
                foreach (var strFile in files) {
                    try {
                        File.SetAttributes(strFile, FileAttributes.Normal);
                        File.Delete(strFile);
                    } catch {
                        success = false;
                        Logger.WriteLine("Can't delete : " + strFile);
                    }
                }
                // Results of the recursive calls are ignored, but a subfolder that could not be
                // emptied makes the final non-recursive delete below fail, so the failure still
                // shows in the result.
                foreach (var strDirectory in directories) {
                    DeleteDirectory(strDirectory);
                }
                try {
                    Directory.Delete(targetDir, false); // default: directory has to be empty, otherwise exception.
                    Logger.WriteLine("Deleted      : " + targetDir);
                } catch {
                    success = false;
                    Logger.WriteLine("Can't delete : " + targetDir);
                }
            } else {
                Logger.WriteLine("Can't find   : " + targetDir);
            }
            return success;
        }

        /// <summary>
        /// Returns the raw entries of the Shortcuts value split on ';', untrimmed; a missing key or
        /// value, or an error opening the key, gives an empty array.
        /// </summary>
        private String[] GetShortcuts() {
            RegistryKey subKeyMisalia = null;
            try {
                subKeyMisalia =       Registry.CurrentUser.OpenSubKey(strRegKeySoftwareGalrotroMisalia);
            } catch {
                // do nothing!
            }
            var shortcuts = new string[] { };
            // Disposing a null key is allowed by using, so the key is released here whether or not
            // it was found.
            using (subKeyMisalia)
            if (subKeyMisalia != null) {
                var sShortcuts = (string)subKeyMisalia.GetValue(strRegKeyShortcuts);
                if (sShortcuts != null) {
                    shortcuts = sShortcuts.Split(';');
                }
            }
            return shortcuts;
        }

    }
}
