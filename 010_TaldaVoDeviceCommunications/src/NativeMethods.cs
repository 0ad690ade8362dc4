using System;
using System.Runtime.InteropServices;

namespace TaldaVo.DeviceCommunications {
    /// <summary>
    /// P/Invoke declarations. None set SetLastError = true, so GetLastError here may return a code
    /// left by other calls.
    /// </summary>
    internal static class NativeMethods {
        [DllImport("setupapi.dll")]
        internal static extern uint CMP_WaitNoPendingInstallEvents( uint timeOut );

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool UnregisterDeviceNotification( IntPtr handle );

        [DllImport("kernel32.dll")]
        internal static extern uint GetLastError();

        [DllImport("kernel32.dll")]
        internal static extern void SetLastError( uint errorCode );
    }
}
