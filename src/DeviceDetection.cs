/*
 * Builds a log report of devices that have a currently referenced device interface, and returns
 * whether any USB-class device matched one of four vendor-ID prefixes. It walks every interface
 * entry under Control\DeviceClasses and keeps those whose Control subkey has a nonzero
 * ReferenceCount. It then resolves each instance path under Enum and sorts it by its ClassGUID
 * into modem, port or per-vendor USB lists. All text goes into one StringBuilder that is logged in
 * a single write at the end, or early if a root key is missing. The static deviceFound field is
 * reset on each call and set only while sorting USB devices.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;

namespace MelviRex
{
    class DeviceDetection
    {
        #region Constants
        // Guids
        const string GUID_MODEM = "{4D36E96D-E325-11CE-BFC1-08002BE10318}";
        /// <summary>
        /// The switch compares these exactly against the ClassGUID value after ToUpper, so each
        /// must stay uppercase and wrapped in braces to ever match.
        /// </summary>
        const string GUID_PORT = "{4D36E978-E325-11CE-BFC1-08002BE10318}";
        const string GUID_USB = "{36FC9E60-C465-11CF-8056-444553540000}";

        // Vids
        const string OPTION_VID = @"USB\VID_0AF0";
        /// <summary>
        /// These are tested with StartsWith against the uppercased instance path, so an instance
        /// such as @"USB\VID_12D1&amp;PID_XXXX\..." falls into the list for the matching prefix.
        /// </summary>
        const string HUAWEI_VID = @"USB\VID_12D1";
        const string NOVATEL_VID = @"USB\VID_1410";
        const string ZTE_VID = @"USB\VID_19D2";

        // Pids
        const string NON_CONVERTED_NOVATEL_PID = "PID_5010";
        /// <summary>
        /// These are searched anywhere in the uppercased instance path with Contains, and a hit
        /// marks that USB device as NON CONVERTED in the report.
        /// </summary>
        const string NON_CONVERTED_ZTE_PID = "PID_2000";

        // Services
        const string SERVICE_USB_STORAGE = "USBSTOR";

        // A struct to keep track of devices and their instance numbers
        struct Device
        {
            /// <summary>
            /// Holds the uppercased instance path, which is printed in the report and searched for
            /// PID strings.
            /// </summary>
            public String instance;
            /// <summary>
            /// The Enum key for the instance is left open here so the report loops can read its
            /// values after the scan finishes.
            /// </summary>
            public RegistryKey key;
        }

        // Registry keys
        const string currentControlSetKey = @"SYSTEM\CurrentControlSet";
        /// <summary>
        /// Both of these paths are opened relative to the CurrentControlSet key, not from the root
        /// of HKLM.
        /// </summary>
        const string deviceClassesKey = @"Control\DeviceClasses";
        const string enumKey = "Enum";
        /// <summary>
        /// A local variable in the scan loop has the same name, so the loop reaches this constant
        /// as DeviceDetection.controlKey.
        /// </summary>
        const string controlKey = "Control";

        // Registry values
        const string referenceCountValue = "ReferenceCount";
        const string deviceInstanceValue = "DeviceInstance";
        const string classGuidValue = "ClassGUID";
        const string deviceDescValue = "DeviceDesc";
        const string driverValue = "Driver";
        const string friendlyNameValue = "FriendlyName";
        const string mfgValue = "Mfg";
        const string serviceValue = "Service";
        /// <summary>
        /// This is a subkey name, not a value, and it is opened from a device's Enum key. Locals in
        /// the report loops reuse the name, hence the class qualification there.
        /// </summary>
        const string deviceParametersKey = "Device Parameters";
        const string portNameValue = "PortName";
        #endregion

        /*
        /Registry structure
         
        SYSTEM
        |
        |----------DeviceClasses
        |          |
        |          |----------{GUID}
        |          |          |
        |          |          |##DeviceInstance##
        |          |
        |          |----------{GUID}
        |          |          |
        |          |          |##DeviceInstance##
        |          |          |
        |          |          |----------{Control}
        |          |                     |
        |          |                     |----------@ReferenceCount@
        |          |
        |          |----------{GUID}
        |          |          |
        |          |          |##DeviceInstance##
        |          |
        |          |----------{GUID}
        |          |          |
        |          |          |##DeviceInstance##
        |          |
        |          |----------{GUID}
        |                     |
        |                     |##DeviceInstance##
        |
        |----------Enum
                   |
                   |----------##DeviceInstance##
                              |
                              |----------DeviceDesc
                              |
                              |----------Driver
                              |
                              |----------friendlyName
                              |
                              |----------Mfg
                              |
                              |----------Service
                              |
                              |----------{Device Parameters}
                              |          |
                              |          |----------PortName
        */

        static string GetValue(RegistryKey key, string name, RegistryValueKind kind)
        {
            // Formats one value as "name: text". For example, a PortName of COM3 read as String
            // gives "PortName: COM3", and a missing value gives "PortName: <null>".
            object value = key.GetValue(name);
            string valueString = "<null>";
            if (value != null)
            {
                // Only String is converted, so any other kind leaves "<null>" even when the value
                // exists. The cast assumes the stored data really is a string whenever String is
                // requested.
                switch (kind)
                {
                    case RegistryValueKind.String:
                        valueString = (string)value;
                        break;
                }
            }
            return name + ": " + valueString;
        }

        /// <summary>
        /// Set to true only for USB-class instances that match a vendor prefix. Modems and ports
        /// never change it.
        /// </summary>
        static bool deviceFound = false;

        /// <summary>
        /// Returns true when at least one USB-class instance matched a vendor prefix. error is set
        /// only when a root key cannot be opened. In that case the method returns false after
        /// logging the partial builder, so every path logs exactly once.
        /// </summary>
        internal static bool StartDeviceDetection(out bool error)
        {
            Logger.WriteLine(string.Empty);

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("-------------------------------------------------------------------------------");
            // The field is static and keeps its value between calls, so it must be cleared before
            // each scan.
            deviceFound = false;
            
            error = false;

            // Open Registry
            RegistryKey registry = Registry.LocalMachine;
            using RegistryKey currentControlSet = registry.OpenSubKey(currentControlSetKey);
            // Each early exit returns false, because deviceFound was just reset, with error set to
            // true.
            if (currentControlSet == null)
            {
                builder.AppendLine("Registry key \"" + currentControlSetKey + "\" does not exist!");
                error = true;
                Logger.WriteLine(builder.ToString());
                return deviceFound;
            }
            using RegistryKey deviceClasses = currentControlSet.OpenSubKey(deviceClassesKey);
            if (deviceClasses == null)
            {
                builder.AppendLine("Registry key \"" + deviceClassesKey + "\" does not exist!");
                error = true;
                Logger.WriteLine(builder.ToString());
                return deviceFound;
            }
            using RegistryKey enumRoot = currentControlSet.OpenSubKey(enumKey);
            if (enumRoot == null)
            {
                builder.AppendLine("Registry key \"" + enumKey + "\" does not exist!");
                error = true;
                Logger.WriteLine(builder.ToString());
                return deviceFound;
            }

            // Saved selected devices
            List<Device> modems = new List<Device>();
            List<Device> ports = new List<Device>();
            List<Device> optionUsbs = new List<Device>();
            List<Device> huaweiUsbs = new List<Device>();
            List<Device> novatelUsbs = new List<Device>();
            List<Device> zteUsbs = new List<Device>();

            List<string> foundDevices = new List<string>();

            string[] guids = deviceClasses.GetSubKeyNames();
            foreach (string guid in guids)
            {
                using RegistryKey guidKey = deviceClasses.OpenSubKey(guid);
                // The key is opened by a name that GetSubKeyNames just returned, so the code
                // expects it to exist.
                string[] deviceInstances = guidKey.GetSubKeyNames();
                foreach (string deviceInstance in deviceInstances)
                {
                    using RegistryKey deviceInstanceKey = guidKey.OpenSubKey(deviceInstance);
                    using RegistryKey controlKey = deviceInstanceKey.OpenSubKey(DeviceDetection.controlKey);
                    // Interface entries without a Control subkey, or without a ReferenceCount in
                    // it, are not counted as active.
                    if (controlKey == null)
                        continue;
                    object referenceCount = controlKey.GetValue(referenceCountValue);
                    if (referenceCount == null)
                        continue;
                    // ReferenceCount is a REG_DWORD, which the registry API returns as a boxed
                    // int, so it is unboxed as int. A nonzero count marks an interface that is
                    // currently in use; zero or missing means the device is skipped.
                    int referenceCountInt = (int)referenceCount;
                    if (referenceCountInt == 0)
                        continue;
                    // DeviceInstance holds the instance path, and that path is also the subkey
                    // name under Enum.
                    object deviceInstanceName = deviceInstanceKey.GetValue(deviceInstanceValue);
                    if (deviceInstanceName == null)
                        continue;
                    // Uppercasing makes the duplicate check and the prefix tests ignore case, and
                    // it matches the uppercase constants.
                    string deviceInstanceNameString = ((string)deviceInstanceName).ToUpper();
                    if (foundDevices.Contains(deviceInstanceNameString))  // In case there is multiple device classes with subkey {Control} with ReferenceCount != 0
                        continue;
                    // The path is recorded before the Enum lookup. An instance whose Enum key or
                    // ClassGUID is missing is therefore skipped for every later class too.
                    foundDevices.Add(deviceInstanceNameString);
                    // Not wrapped in using, because the Device keeps this key for the report loops
                    // after the scan ends.
                    RegistryKey deviceKey = enumRoot.OpenSubKey(deviceInstanceNameString);
                    if (deviceKey == null)
                        continue;
                    object classGuid = deviceKey.GetValue(classGuidValue);
                    if (classGuid == null)
                        continue;
                    string classGuidString = ((string)classGuid).ToUpper();

                    Device device = new Device();
                    device.instance = deviceInstanceNameString;
                    device.key = deviceKey;

                    // Devices of any other class are dropped, but they still stay in foundDevices.
                    switch (classGuidString)
                    {
                        case GUID_MODEM:
                            {
                                modems.Add(device);
                                break;
                            }
                        case GUID_PORT:
                            {
                                ports.Add(device);
                                break;
                            }
                        case GUID_USB:
                            {
                                // Prefixes are checked in order and the first match wins. A
                                // USB-class instance that matches no prefix reaches the final
                                // break without being listed or setting deviceFound.
                                if (deviceInstanceNameString.StartsWith(OPTION_VID))
                                {
                                    deviceFound = true;
                                    optionUsbs.Add(device);
                                    break;
                                }
                                if (deviceInstanceNameString.StartsWith(HUAWEI_VID))
                                {
                                    deviceFound = true;
                                    huaweiUsbs.Add(device);
                                    break;
                                }
                                if (deviceInstanceNameString.StartsWith(NOVATEL_VID))
                                {
                                    deviceFound = true;
                                    novatelUsbs.Add(device);
                                    break;
                                }
                                if (deviceInstanceNameString.StartsWith(ZTE_VID))
                                {
                                    deviceFound = true;
                                    zteUsbs.Add(device);
                                    break;
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }
            }

            // Each section prints either a "NO ..." line or a heading followed by entries numbered
            // from 1.
            if (modems.Count == 0)
                builder.AppendLine("NO MODEMS");
            else
            {
                builder.AppendLine("MODEMS:");
                int i = 1;
                foreach (Device device in modems)
                {
                    builder.AppendLine(i + ". " + device.instance);
                    i++;
                    builder.AppendLine("\t\t " + GetValue(device.key, deviceDescValue, RegistryValueKind.String));
                    builder.AppendLine("\t\t " + GetValue(device.key, driverValue, RegistryValueKind.String));
                    builder.AppendLine("\t\t " + GetValue(device.key, friendlyNameValue, RegistryValueKind.String));
                    builder.AppendLine("\t\t " + GetValue(device.key, mfgValue, RegistryValueKind.String));
                    // When Device Parameters is missing, only the PortName line is skipped. The
                    // continue is harmless because i was already incremented.
                    RegistryKey deviceParametersKey = device.key.OpenSubKey(DeviceDetection.deviceParametersKey);
                    if (deviceParametersKey == null)
                        continue;
                    builder.AppendLine("\t\t " + GetValue(deviceParametersKey, portNameValue, RegistryValueKind.String));
                }
            }
            builder.AppendLine("");

            // Ports use the same layout as modems: four Enum values and an optional PortName.
            if (ports.Count == 0)
                builder.AppendLine("NO PORTS");
            else
            {
                builder.AppendLine("PORTS:");
                int i = 1;
                foreach (Device device in ports)
                {
                    builder.AppendLine(i + ". " + device.instance);
                    i++;
                    builder.AppendLine("\t\t " + GetValue(device.key, deviceDescValue, RegistryValueKind.String));
                    builder.AppendLine("\t\t " + GetValue(device.key, driverValue, RegistryValueKind.String));
                    builder.AppendLine("\t\t " + GetValue(device.key, friendlyNameValue, RegistryValueKind.String));
                    builder.AppendLine("\t\t " + GetValue(device.key, mfgValue, RegistryValueKind.String));
                    RegistryKey deviceParametersKey = device.key.OpenSubKey(DeviceDetection.deviceParametersKey);
                    if (deviceParametersKey == null)
                        continue;
                    builder.AppendLine("\t\t " + GetValue(deviceParametersKey, portNameValue, RegistryValueKind.String));
                }
            }
            builder.AppendLine("");

            // Devices in this list are always reported as CONVERTED, with no further check.
            if (optionUsbs.Count == 0)
                builder.AppendLine("NO OPTION USBS");
            else
            {
                builder.AppendLine("OPTION USBS:");
                int i = 1;
                foreach (Device device in optionUsbs)
                {
                    builder.AppendLine(i + ". " + device.instance);
                    i++;
                    builder.AppendLine("\t\t CONVERTED");
                }
            }
            builder.AppendLine("");

            if (huaweiUsbs.Count == 0)
                builder.AppendLine("NO HUAWEI USBS");
            else
            {
                builder.AppendLine("HUAWEI USBS:");
                int i = 1;
                foreach (Device device in huaweiUsbs)
                {
                    builder.AppendLine(i + ". " + device.instance);
                    i++;
                    // For this list, the Service value decides the state. An exact, case-sensitive
                    // match with USBSTOR prints NON CONVERTED, and any other string prints
                    // CONVERTED. With no Service value, only the numbered line is printed.
                    object service = device.key.GetValue(serviceValue);
                    if (service == null)
                        continue;
                    string serviceString = (string)service;
                    if (serviceString == SERVICE_USB_STORAGE)
                    {
                        builder.AppendLine("\t\t NON CONVERTED");
                    }
                    else
                    {
                        builder.AppendLine("\t\t CONVERTED");
                    }
                }
            }
            builder.AppendLine("");

            if (novatelUsbs.Count == 0)
                builder.AppendLine("NO NOVATEL USBS");
            else
            {
                builder.AppendLine("NOVATEL USBS:");
                int i = 1;
                foreach (Device device in novatelUsbs)
                {
                    builder.AppendLine(i + ". " + device.instance);
                    i++;
                    // The state here comes only from the instance path. If the PID text appears
                    // anywhere in it, the device is NON CONVERTED.
                    if (device.instance.Contains(NON_CONVERTED_NOVATEL_PID))
                    {
                        builder.AppendLine("\t\t NON CONVERTED");
                    }
                    else
                    {
                        builder.AppendLine("\t\t CONVERTED");
                    }
                }
            }
            builder.AppendLine("");

            if (zteUsbs.Count == 0)
                builder.AppendLine("NO ZTE USBS");
            else
            {
                builder.AppendLine("ZTE USBS:");
                int i = 1;
                foreach (Device device in zteUsbs)
                {
                    builder.AppendLine(i + ". " + device.instance);
                    i++;
                    // Uses the same Contains rule as the previous list, with its own PID string.
                    if (device.instance.Contains(NON_CONVERTED_ZTE_PID))
                    {
                        builder.AppendLine("\t\t NON CONVERTED");
                    }
                    else
                    {
                        builder.AppendLine("\t\t CONVERTED");
                    }
                }
            }
            builder.AppendLine("-------------------------------------------------------------------------------");

            // The whole report is written to the logger in a single call, after the blank line
            // written at the start.
            Logger.WriteLine(builder.ToString());

            // This reflects only the USB prefix matches from this scan, whatever modems or ports
            // were found.
            return deviceFound;
        }
    }
}
