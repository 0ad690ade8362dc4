using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

namespace TaldaVo.DeviceCommunications {
    /// <summary>
    /// Metods and properties for accessing USB-HID devices.
    /// </summary>
    public partial class HidFunctions
    {
        /// <summary>
        /// Shared by all callers and threads; a call on one thread can overwrite the code another
        /// thread is about to read.
        /// </summary>
        private static uint s_errorCode;

        private static void CheckWindowsError() {
            s_errorCode = NativeMethods.GetLastError();
        }

        private static void GetWindowsError() {
            s_errorCode = NativeMethods.GetLastError();
        }

        private static void ClearWindowsError() {
            s_errorCode = 0;

            // Resets the thread's Windows error as well, so a later GetLastError reflects only
            // calls made after this point.
            NativeMethods.SetLastError(0);
        }

        /// <summary>
        /// The error code returned from the most recently-called Windows API function.
        /// </summary>
        public static uint LastErrorCode {
            get {
                return s_errorCode;
            }
        }

        /// <summary>
        /// Retrieves information that describes the specified USB device.
        /// </summary>
        public static HidDevice[] FindHidDevices( ushort vendorID, ushort productID ) {
            List<HidDevice> hidDevices = GetHidDevices( vendorID, productID );

            HidDevice[] result;
            // Never returns null: an empty list yields a zero-length array.
            if ( hidDevices.Count > 0 ) {
                result = hidDevices.ToArray();
            } else {
                result = new HidDevice[0];
            }

            return result;
        }
    }
}
