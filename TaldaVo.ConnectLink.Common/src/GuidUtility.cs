using System;
using System.Security.Cryptography;
using System.Text;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Name-based Guids (RFC 4122, version 5): the same namespace and name always give the
    /// same Guid.
    /// </summary>
    public static class GuidUtility
    {
        /// <summary>
        /// The RFC 4122 namespace for URLs.
        /// </summary>
        public static readonly Guid UrlNamespace = new Guid("6ba7b811-9dad-11d1-80b4-00c04fd430c8");

        public static Guid Create(Guid namespaceId, string name)
        {
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            byte[] namespaceBytes = namespaceId.ToByteArray();
            SwapByteOrder(namespaceBytes);

            byte[] hash;
            using (var sha1 = SHA1.Create())
            {
                sha1.TransformBlock(namespaceBytes, 0, namespaceBytes.Length, null, 0);
                sha1.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
                hash = sha1.Hash;
            }

            var guid = new byte[16];
            Array.Copy(hash, 0, guid, 0, 16);
            guid[6] = (byte)((guid[6] & 0x0F) | (5 << 4));
            guid[8] = (byte)((guid[8] & 0x3F) | 0x80);
            SwapByteOrder(guid);
            return new Guid(guid);
        }

        // Guid.ToByteArray keeps the first three fields little-endian; RFC 4122 wants network order.
        private static void SwapByteOrder(byte[] guid)
        {
            Swap(guid, 0, 3);
            Swap(guid, 1, 2);
            Swap(guid, 4, 5);
            Swap(guid, 6, 7);
        }

        private static void Swap(byte[] bytes, int left, int right)
        {
            byte temp = bytes[left];
            bytes[left] = bytes[right];
            bytes[right] = temp;
        }
    }
}
