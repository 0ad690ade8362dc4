using System;
using System.IO;
using TaldaVo.DeviceCommunications;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Reads and programs a Q-Ring (ST-33Q+ transmitter) over HID. The device itself is a plain stand-in:
    /// its programming protocol is not known, so the bootloader and the firmware image go to it in plain
    /// 64-byte output reports (report id 0, 2-byte block number, up to 61 data bytes), and the device
    /// counts as running its application whenever it can be opened, with no version to report.
    /// </summary>
    public class QRingProgrammer
    {
        private const int ReportLength = 64;
        private const int BlockData = ReportLength - 3;

        public event EventHandler<QRingProgrammerProgressArgs> ProgrammingProgress;

        public static string GetSerialNumber(string devicePath)
        {
            using (HidDevice device = Open(devicePath))
            {
                return device != null ? device.DeviceSerialNumber : null;
            }
        }

        public static DeviceMode GetDeviceMode(string devicePath)
        {
            using (HidDevice device = Open(devicePath))
            {
                return device != null ? DeviceMode.NormalOperation : DeviceMode.Unknown;
            }
        }

        /// <summary>The stand-in device has no version query: empty.</summary>
        public static string GetVersion(string devicePath)
        {
            return string.Empty;
        }

        /// <summary>Writes the bootloader, then the firmware; false when the device could not take them.</summary>
        public bool StartArmProgramming(string devicePath, string bootloaderFile, string firmwareFile)
        {
            byte[] bootloader = File.ReadAllBytes(bootloaderFile);
            byte[] firmware = File.ReadAllBytes(firmwareFile);
            uint total = (uint)(bootloader.Length + firmware.Length);
            using (HidDevice device = Open(devicePath))
            {
                if (device == null ||
                    !Write(device, bootloader, ProgrammingStep.ProgrammingBootloader, 0, total) ||
                    !Write(device, firmware, ProgrammingStep.ProgrammingSoftware, (uint)bootloader.Length, total))
                {
                    Raise(ProgrammingStep.ErrorWhileProgramming, 0, total, device != null ? device.LastErrorCode : 0);
                    return false;
                }
            }
            Raise(ProgrammingStep.Completed, total, total, 0);
            return true;
        }

        private bool Write(HidDevice device, byte[] image, ProgrammingStep step, uint done, uint total)
        {
            for (int block = 0; block * BlockData < image.Length; block++)
            {
                int count = Math.Min(BlockData, image.Length - block * BlockData);
                var report = new byte[ReportLength];
                report[1] = (byte)(block >> 8);
                report[2] = (byte)block;
                Array.Copy(image, block * BlockData, report, 3, count);
                if (!device.WriteDeviceReport(report))
                {
                    return false;
                }
                Raise(step, done + (uint)(block * BlockData + count), total, 0);
            }
            return true;
        }

        private static HidDevice Open(string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath))
            {
                return null;
            }
            var device = new HidDevice(devicePath);
            if (device.Connect())
            {
                return device;
            }
            device.Dispose();
            return null;
        }

        private void Raise(ProgrammingStep step, uint done, uint total, uint error)
        {
            var handler = ProgrammingProgress;
            if (handler != null)
            {
                handler(this, new QRingProgrammerProgressArgs { Status = step, BytesComplete = done, TotalBytes = total, ErrorCode = error });
            }
        }
    }
}
