// Stand-in: the Squid's own report-protection protocol is not in the tree. This half of SecurityManager is a
// plain one: the handshake message carries no key, and reports pass through unchanged.
using System;
using System.Collections.Generic;
using System.Text;

namespace TaldaVo.DeviceCommunications
{
    /// <summary>
    /// The protocal half of the SecurityManager. Each instance registers its device under an id, which
    /// ResetEncoding and Dispose name.
    /// </summary>
    public partial class SecurityManager
    {
        private static int sLastDeviceId;
        private static readonly HashSet<int> sDevices = new HashSet<int>();

        public SecurityManager(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentException("Argument data is invalid", "serialNumber");
            }

            lock (mGlobalLockObject)
            {
                mDeviceId = ++sLastDeviceId;
                sDevices.Add(mDeviceId);
            }
        }

        /// <summary>
        /// The 64-byte report that asks the device to change protocal: "{id},SetProtocal\n", with the low
        /// byte of the sum of bytes 0..62 at 63.
        /// </summary>
        public byte[] CreateProtocalMessage(byte commandId)
        {
            byte[] message = new byte[64];
            byte[] text = Encoding.ASCII.GetBytes(string.Format("{0},SetProtocal\n", commandId));
            Array.Copy(text, message, text.Length);

            uint sum = 0;
            for (int i = 0; i < message.Length - 1; i++)
            {
                sum += message[i];
            }
            message[63] = (byte)sum;

            return message;
        }

        /// <summary>
        /// Encodes a report for the device (encode true) or decodes one from it (encode false): a copy.
        /// </summary>
        public byte[] Parse64ByteData(byte[] data, bool encode)
        {
            lock (mGlobalLockObject)
            {
                if (!sDevices.Contains(mDeviceId))
                {
                    throw new ObjectDisposedException("SecurityManager");
                }
            }

            return (byte[])data.Clone();
        }

        private static bool ResetDeviceProtocal(int deviceId)
        {
            return sDevices.Contains(deviceId);
        }

        private void DisposeManagedResources()
        {
            lock (mGlobalLockObject)
            {
                sDevices.Remove(mDeviceId);
                mDeviceId = 0;
            }
        }
    }
}
