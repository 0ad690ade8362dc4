using System;
using System.Runtime.InteropServices;

namespace TaldaVo.DeviceCommunications {
    /// <summary>
    /// P/Invoke declarations. All set SetLastError = true, and GetLastError returns the code saved
    /// by the runtime after the most recent of these calls.
    /// </summary>
    internal static class NativeMethods {
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern uint CMP_WaitNoPendingInstallEvents( uint timeOut );

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool UnregisterDeviceNotification( IntPtr handle );

        internal static uint GetLastError() {
            return (uint)Marshal.GetLastWin32Error();
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern void SetLastError( uint errorCode );
    }
}
