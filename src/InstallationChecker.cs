using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace MelviRex
{
    /// <summary>
    /// This class checks for the presence of an installed MISALIA
    /// </summary>
    internal class InstallationChecker
    {
        #region Constants
        private const string SoftwareGalrotroMisalia = "SOFTWARE\\Galrotro\\MISALIA";
        private const string Software64GalrotroMisalia = "SOFTWARE\\Wow6432Node\\Galrotro\\MISALIA";
        private const string SoftwareGalrotroVmc = "SOFTWARE\\Galrotro\\VMC";
        private const string SoftwareDirectoryKey = "SetupDirectory";
        #endregion

        #region public Methods
        /// <summary>
        /// This function tries to read out the directory of the current MISALIA installation
        /// </summary>
        /// <returns>True if the MISALIA installation directory exists</returns>
        internal static bool CheckMisaliaIsInstalled()
        {
            // Both the plain and the Wow6432Node location are read, so the directory is found
            // whichever of the two the setup wrote to.
            string misaliaDir = ReadVfMisalia(SoftwareGalrotroMisalia, SoftwareDirectoryKey);       // 32Bit path
            string misalia64Dir = ReadVfMisalia(Software64GalrotroMisalia, SoftwareDirectoryKey);   // 64 bit path

            // fallback, if MISALIA version < 1.0.27 was detectd:
            if ((string.IsNullOrEmpty(misaliaDir)) && (string.IsNullOrEmpty(misalia64Dir)))
            {
                // The VMC key is read only when both MISALIA locations are empty; a value found here
                // lands in misaliaDir and so is used below.
                misaliaDir = ReadVfMisalia(SoftwareGalrotroVmc, SoftwareDirectoryKey); // check for old VMC driver
            }
            misaliaDir = (string.IsNullOrEmpty(misaliaDir)) ? misalia64Dir : misaliaDir; // prefer the 32Bit path, take 64Bit if not present

            // A registry entry alone is not enough: if the directory no longer exists on disk, the
            // result is false.
            return ((!string.IsNullOrEmpty(misaliaDir)) && Directory.Exists(misaliaDir)) ? true : false;
        }
        #endregion

        #region local functions
        /// <summary>
        /// This function tries to read out the directory of a MISALIA install
        /// </summary>
        /// <param name="key">The registry key directory</param>
        /// <param name="entry">The value to ask for</param>
        /// <returns>The directory, or an empty string on failure</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Catch all exceptions here. Don't want to crash if there's something weird in the file system.")]
        private static string ReadVfMisalia(string key, string entry)
        {
            try
            {
                // Any failure is turned into an empty string, which callers read as "not
                // installed".
                return GetRegistryValue(RegistryHive.LocalMachine, key, entry, RegistryValueKind.String);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Retrieves a registry value from the specified hive.
        /// </summary>
        /// <param name="hive">The registry hive in which to locate the registry <c>value</c> and <c>key</c>.</param>
        /// <param name="key">The subkey of the hive in which to locate the registry <c>value</c>.</param>
        /// <param name="value">The name of the value whose contents are to be retrieved.</param>
        /// <param name="kind">The expected datatype of the <c>value</c>.</param>
        /// <returns>An empty string if the registry value could not be opened (for example, does not exist), or if any error occured, 
        /// else the value of the registry item in <c>value</c>.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Catch all exceptions here. Don't want to crash if there's something weird in the registry.")]
        private static string GetRegistryValue(RegistryHive hive, string key, string value, RegistryValueKind kind)
        {
            string returnObj = string.Empty;
            try
            {
                // A null key or value name gives an empty string without touching the registry.
                if ((null == key) || (null == value))
                    return returnObj;
                // The local hive in its default view; both keys are disposed when the
                // block ends.
                using (RegistryKey h = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (RegistryKey registryKey = h.OpenSubKey(key))
                {
                    // OpenSubKey returns null for a missing subkey, which leaves the result empty.
                    if (null != registryKey)
                    {
                        returnObj = GetRegistryValue(value, kind, registryKey);
                    }
                }
            }
            catch
            {
                returnObj = string.Empty;
            }
            return returnObj;
        }

        /// <summary>
        /// Reads the value if it has the expected registry type
        /// </summary>
        /// <param name="value">The name of the value whose contents are to be retrieved.</param>
        /// <param name="kind">The expected datatype of the <c>value</c>.</param>
        /// <param name="registryKey">The subkey of the hive in which to locate the registry <c>value</c>.</param>
        /// <returns>The value as string, or an empty string on failure</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031", Justification="Catch all exceptions here. Don't want to crash if there's something weird in the registry.")]
        private static string GetRegistryValue(string value, RegistryValueKind kind, RegistryKey registryKey)
        {
            string returnObj = string.Empty;
            if (null == value) return returnObj;
            #region determine valuetype
            RegistryValueKind result;
            try
            {
                // A missing value makes GetValueKind throw; the outer catch turns that into an
                // empty string.
                result = registryKey.GetValueKind(value);
                // A value of a different registry type, for example ExpandString when String is
                // asked for, is not converted and yields an empty string.
                if (result == kind)
                {
                    // standard case: value has expected type
                    try
                    {
                        // A value with no data comes back as null here and leaves the result
                        // empty.
                        object v = registryKey.GetValue(value, null);
                        if (null != v)
                        {
                            returnObj =
                                (string)
                                Convert.ChangeType(v,
                                                   typeof (string), CultureInfo.InvariantCulture);
                        }
                    }
                    catch
                    {
                        returnObj = string.Empty;
                    }
                }
            }
            catch
            {
                returnObj = string.Empty;
            }

            #endregion
            return returnObj;
        }
        #endregion
    }
}
