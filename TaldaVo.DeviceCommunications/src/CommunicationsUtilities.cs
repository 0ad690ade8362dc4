using System;

namespace TaldaVo.DeviceCommunications {
    public class CommunicationsUtilities {
        
        public static bool InstallationEventsAreComplete() {
            // A timeout of zero checks without waiting. Only a return of zero counts as complete.
            return NativeMethods.CMP_WaitNoPendingInstallEvents(0) == 0u;
        }

        public static bool UnregisterWindowForHIDNotifications( IntPtr notificationHandle ) {
            // Success is judged by the boolean result of the call.
            return NativeMethods.UnregisterDeviceNotification( notificationHandle );
        }
    }
}
