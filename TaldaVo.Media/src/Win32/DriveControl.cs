using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace TaldaVo.Win32
{
    /// <summary>
    /// Opening a drive and sending it storage control codes (check, load and eject media).
    /// </summary>
    public static partial class Functions
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
                                                       uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int DeviceIoControl(SafeFileHandle device, IOControlCode controlCode, IntPtr inBuffer, uint inBufferSize,
                                                 IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);
    }

    public static class Constants
    {
        public const int FALSE = 0;
        public const uint GenericRead = 0x80000000;
        public const uint FILE_SHARE_READ = 0x00000001;
        public const uint OpenExisting = 3;

        /// <summary>
        /// dbcv_flags of a volume device-change message.
        /// </summary>
        public enum VolumeChangeFlags : ushort
        {
            Media = 0x0001,
            Net = 0x0002
        }
    }

    /// <summary>
    /// IOCTL_STORAGE_* codes (device type 0x2D, buffered, read access).
    /// </summary>
    public enum IOControlCode : uint
    {
        StorageCheckVerify = 0x002D4800,
        StorageEjectMedia = 0x002D4808,
        StorageLoadMedia = 0x002D480C
    }

    public static class WindowsMessages
    {
        public const int WM_DEVICECHANGE = 0x0219;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    }
}
