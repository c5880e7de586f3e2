/*
 * Bit-flag codes for a controller's outcome: Ok is zero, and each deletion failure and the
 * device-detected case has its own bit, so several codes can be combined with OR.
 */
using System;

namespace MelviRex
{
    // Error and Event Codes
    [Flags]
    internal enum ControllerStatus
    {
        Ok = 0x00,
        Error_Unknown = 0x01,
        Error_DeletionData = 0x02,
        Error_DeletionSettings = 0x04,
        Error_DeletionDriver = 0x08,
        Error_DeletionMiscellaneous = 0x10,
        Error_DeletionUserDataDirectory = 0x20,
        Error_DeletionAppdataRoamingGalrotroMisaliaVmcDirectory = 0x40,
        Error_DeletionAppdataRoamingMisaliaVmcDirectory = 0x80,
        Error_DeviceDetected = 0x0100,        // Positive error message
        EndOfEnumeration = 0x0101,
    }
}
