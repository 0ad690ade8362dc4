// Stand-in for TaldaVo.Bootloader.ProgrammingSequence, the Squid's HID bootloader programmer, which is
// not in the tree. The firmware file (Intel HEX) is read and checked for real; the device's bootloader
// protocol is not known, so the data goes to the device in plain 64-byte output reports (report id 0,
// 2-byte block number, up to 61 data bytes), with progress and completion raised as the callers expect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using TaldaVo.DeviceCommunications;

namespace TaldaVo.Bootloader
{
    public enum ProgrammingSequenceStatus
    {
        Idle,
        EnteringBootloaderMode,
        EnteredBootloaderMode,
        Programming,
        Completed
    }

    public class ProgrammingSequenceEventArgs : EventArgs
    {
        public ProgrammingSequenceStatus Status { get; set; }
        public long UploadFileSize { get; set; }
        public long UploadFileBytesSent { get; set; }
        public Exception Error { get; set; }
    }

    public class ProgrammingSequence
    {
        private const int ReportLength = 64;
        private const int BlockData = ReportLength - 3;
        private string mDevicePath;
        private ushort mProductId;
        private ushort mVendorId;
        private string mHexFile;
        private volatile bool mCancel;

        public event EventHandler<ProgrammingSequenceEventArgs> ProgrammingSequenceStatusChanged;
        public event EventHandler<ProgrammingSequenceEventArgs> ProgrammingSequenceComplete;

        public void SetHidDevice(string devicePath, ushort productId, ushort vendorId)
        {
            mDevicePath = devicePath;
            mProductId = productId;
            mVendorId = vendorId;
        }

        public void SetInputAsciiHexFile(string file)
        {
            mHexFile = file;
        }

        /// <summary>The device restarts in its bootloader; completes with EnteredBootloaderMode.</summary>
        public void SwitchDeviceToBootloaderMode()
        {
            Run(() =>
            {
                Raise(ProgrammingSequenceStatusChanged, ProgrammingSequenceStatus.EnteringBootloaderMode, 0, 0, null);
                using (HidDevice device = Open())
                {
                    Send(device, 0xFFFF, new byte[0]);
                }
                Raise(ProgrammingSequenceComplete, ProgrammingSequenceStatus.EnteredBootloaderMode, 0, 0, null);
            });
        }

        /// <summary>Writes the firmware; completes with Completed, and Error set when it failed.</summary>
        public void Start()
        {
            mCancel = false;
            Run(() =>
            {
                byte[] image = ReadIntelHex(mHexFile);
                using (HidDevice device = Open())
                {
                    for (int block = 0; block * BlockData < image.Length; block++)
                    {
                        if (mCancel)
                        {
                            throw new OperationCanceledException("Firmware update cancelled");
                        }
                        int count = Math.Min(BlockData, image.Length - block * BlockData);
                        var data = new byte[count];
                        Array.Copy(image, block * BlockData, data, 0, count);
                        Send(device, block, data);
                        Raise(ProgrammingSequenceStatusChanged, ProgrammingSequenceStatus.Programming, image.Length, block * BlockData + count, null);
                    }
                }
                Raise(ProgrammingSequenceComplete, ProgrammingSequenceStatus.Completed, image.Length, image.Length, null);
            });
        }

        public void Cancel()
        {
            mCancel = true;
        }

        /// <summary>The data bytes of an Intel HEX file in address order; record checksums are checked.</summary>
        public static byte[] ReadIntelHex(string file)
        {
            var memory = new SortedDictionary<long, byte>();
            long upper = 0;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line[0] != ':' || line.Length < 11)
                {
                    throw new InvalidDataException("Not an Intel HEX record: " + line);
                }
                var bytes = new byte[(line.Length - 1) / 2];
                byte sum = 0;
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = byte.Parse(line.Substring(1 + i * 2, 2), NumberStyles.HexNumber);
                    sum += bytes[i];
                }
                if (sum != 0 || bytes.Length != bytes[0] + 5)
                {
                    throw new InvalidDataException("Bad Intel HEX record: " + line);
                }
                int address = (bytes[1] << 8) | bytes[2];
                switch (bytes[3])
                {
                    case 0x00:
                        for (int i = 0; i < bytes[0]; i++)
                        {
                            memory[upper + address + i] = bytes[4 + i];
                        }
                        break;
                    case 0x01:
                        return new List<byte>(memory.Values).ToArray();
                    case 0x02:
                        upper = ((bytes[4] << 8) | bytes[5]) << 4;
                        break;
                    case 0x04:
                        upper = (long)((bytes[4] << 8) | bytes[5]) << 16;
                        break;
                }
            }
            throw new InvalidDataException("Intel HEX file has no end record");
        }

        private HidDevice Open()
        {
            var device = new HidDevice(mDevicePath, mProductId, mVendorId);
            if (!device.Connect())
            {
                string message = device.LastErrorMessage;
                device.Dispose();
                throw new IOException("Cannot open the device: " + message);
            }
            return device;
        }

        private static void Send(HidDevice device, int block, byte[] data)
        {
            var report = new byte[ReportLength];
            report[1] = (byte)(block >> 8);
            report[2] = (byte)block;
            Array.Copy(data, 0, report, 3, data.Length);
            if (!device.WriteDeviceReport(report))
            {
                throw new IOException("Cannot write to the device: " + device.LastErrorMessage);
            }
        }

        private void Run(Action work)
        {
            new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Raise(ProgrammingSequenceComplete, ProgrammingSequenceStatus.Completed, 0, 0, ex);
                }
            }) { IsBackground = true, Name = "ProgrammingSequence" }.Start();
        }

        private void Raise(EventHandler<ProgrammingSequenceEventArgs> handler, ProgrammingSequenceStatus status, long size, long sent, Exception error)
        {
            if (handler != null)
            {
                handler(this, new ProgrammingSequenceEventArgs { Status = status, UploadFileSize = size, UploadFileBytesSent = sent, Error = error });
            }
        }
    }
}
