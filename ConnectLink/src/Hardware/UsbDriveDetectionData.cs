/*
 * Carries a USB disk detection event together with the drive letter and DriveInfo it concerns.
 */
using System.IO;
using TaldaVo.ConnectLink.Common;

namespace ConnectLink.Hardware
{
    public class UsbDriveDetectionData
    {
        public UsbDiskDetectionEventType Event;
        public string DriveLetter;
        public DriveInfo DriveInfo;
    }
}
