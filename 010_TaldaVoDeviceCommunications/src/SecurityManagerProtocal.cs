// Stand-in: the Squid's own report-protection protocol is not in the tree; this half of SecurityManager
// only lets the host side run (a real device will not understand it).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace TaldaVo.DeviceCommunications
{
    /// <summary>
    /// The protocal half of the SecurityManager. Each instance registers its device under an id.
    /// The handshake message carries a fresh session value. From then on every 64-byte report is
    /// XORed with a key made from the serial number, the session value and the direction, so one
    /// side undoes what the other side did. ResetEncoding drops the session value, and reports then
    /// pass through unchanged until the next handshake.
    /// </summary>
    public partial class SecurityManager
    {
        private static int sLastDeviceId;
        private static readonly Dictionary<int, byte[]> sSessionValues = new Dictionary<int, byte[]>();

        private readonly byte[] mSerialBytes;

        public SecurityManager(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentException("Argument data is invalid", "serialNumber");
            }

            mSerialBytes = Encoding.ASCII.GetBytes(serialNumber);

            lock (mGlobalLockObject)
            {
                mDeviceId = ++sLastDeviceId;
                sSessionValues[mDeviceId] = null;
            }
        }

        /// <summary>
        /// Starts a new session and builds the 64-byte report that hands it to the device:
        /// "{id},SetProtocal,{session value in hex}\n", a random byte at 62 and the low byte of the
        /// sum of bytes 0..62 at 63.
        /// </summary>
        public byte[] CreateProtocalMessage(byte commandId)
        {
            byte[] session = new byte[16];
            byte[] message = new byte[64];

            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(session);
                random.GetBytes(message, 62, 1);
            }

            lock (mGlobalLockObject)
            {
                sSessionValues[mDeviceId] = session;
            }

            byte[] text = Encoding.ASCII.GetBytes(string.Format("{0},SetProtocal,{1}\n", commandId, BitConverter.ToString(session).Replace("-", "")));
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
        /// Encodes a report for the device (encode true) or decodes one from it (encode false). The
        /// result is a new array; without a session it is an unchanged copy.
        /// </summary>
        public byte[] Parse64ByteData(byte[] data, bool encode)
        {
            byte[] result = (byte[])data.Clone();
            byte[] session;

            lock (mGlobalLockObject)
            {
                if (!sSessionValues.TryGetValue(mDeviceId, out session))
                {
                    throw new ObjectDisposedException("SecurityManager");
                }
            }

            if (session != null)
            {
                byte[] keyMaterial = new byte[mSerialBytes.Length + session.Length + 1];
                mSerialBytes.CopyTo(keyMaterial, 0);
                session.CopyTo(keyMaterial, mSerialBytes.Length);
                // The direction is that of the report: host to device when encoding.
                keyMaterial[keyMaterial.Length - 1] = (byte)(encode ? 1 : 2);

                byte[] key;
                using (SHA256 sha = SHA256.Create())
                {
                    key = sha.ComputeHash(keyMaterial);
                }

                for (int i = 0; i < result.Length; i++)
                {
                    result[i] ^= key[i % key.Length];
                }
            }

            return result;
        }

        private static bool ResetDeviceProtocal(int deviceId)
        {
            if (!sSessionValues.ContainsKey(deviceId))
            {
                return false;
            }

            sSessionValues[deviceId] = null;
            return true;
        }

        private void DisposeManagedResources()
        {
            lock (mGlobalLockObject)
            {
                sSessionValues.Remove(mDeviceId);
                mDeviceId = 0;
            }
        }
    }
}
