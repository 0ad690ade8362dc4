using System.Security.Cryptography;
using System.Text;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// Hex digests of text (UTF-8), used for change hashes and request signatures.
    /// </summary>
    public static partial class HashGenerator
    {
        public static string GetMD5Hash(string text)
        {
            using (var md5 = MD5.Create())
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
        }

        public static string GetSHA1Hash(string text)
        {
            using (var sha1 = SHA1.Create())
                return ToHex(sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
        }

        private static string ToHex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
