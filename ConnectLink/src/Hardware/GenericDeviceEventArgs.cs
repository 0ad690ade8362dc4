using System;

namespace ConnectLink.Hardware
{
    /// <summary>
    /// A device interface that arrived or left (HardwareManager.NotifyGenericDevice), with the
    /// vendor and product ids read from its device path.
    /// </summary>
    public class GenericDeviceEventArgs : EventArgs
    {
        public enum NotificationType
        {
            Add,
            Remove
        }

        public GenericDeviceEventArgs(NotificationType notification, string devicePath, ushort vid, ushort pid)
        {
            Notification = notification;
            DevicePath = devicePath;
            VID = vid;
            PID = pid;
        }

        public NotificationType Notification { get; private set; }
        public string DevicePath { get; private set; }
        public ushort VID { get; private set; }
        public ushort PID { get; private set; }
    }
}
