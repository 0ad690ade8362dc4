using System;

namespace TaldaVo.DeviceCommunications {
    public class CommunicationsUtilities {
        
        public static bool InstallationEventsAreComplete() {
            // A timeout of zero checks without waiting. Only a return of zero counts as complete.
            return NativeMethods.CMP_WaitNoPendingInstallEvents(0) == 0u;
        }

        public static bool UnregisterWindowForHIDNotifications( IntPtr notificationHandle ) {
            // The boolean result is ignored, so success is judged only by the thread's last error
            // code below.
            NativeMethods.UnregisterDeviceNotification( notificationHandle );
            return NativeMethods.GetLastError() == 0;
        }
    }
}
