using System;
using System.Security.Cryptography;
using System.Text;

namespace TaldaVo.ConnectLink.Common.Registration
{
    /// <summary>
    /// Protects the secrets kept in the local registration file (password, report key) for the
    /// current user of this machine; the key text is mixed in as extra entropy. Text comes back as
    /// Base64.
    /// </summary>
    internal sealed class Crypto : IDisposable
    {
        private readonly byte[] mEntropy;

        private Crypto(string key)
        {
            mEntropy = Encoding.UTF8.GetBytes("TaldaVo.ConnectLink.Registration:" + key);
        }

        public static Crypto CreateCrypto(string key)
        {
            return new Crypto(key ?? string.Empty);
        }

        public string Encrypt(string value)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? string.Empty), mEntropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        public string Decrypt(string value)
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(value), mEntropy, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }

        public void Dispose()
        {
            Array.Clear(mEntropy, 0, mEntropy.Length);
        }
    }
}
