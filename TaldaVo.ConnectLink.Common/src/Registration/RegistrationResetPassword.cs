/*
 * Builds a password-reset link that carries a hash derived from the email and hands that link to
 * Process.Start. The hash trims and reverses the address, then chains hash rounds around a
 * character-blanking step.
 */
using System.Text;
using System.Diagnostics;
using System;

namespace TaldaVo.ConnectLink.Common.Registration
{
    public class RegistrationResetPassword
    {
        public static string GenerateEmailHash(string email)
        {
            // Drops two characters from each end and reverses the rest: "abcdef" gives "dc".
            // Emails under four characters make Substring throw.
            string hashKey = email.Substring(0, email.Length - 2);
            hashKey = hashKey.Substring(2);
            char[] charArray = hashKey.ToCharArray();
            Array.Reverse(charArray);
            hashKey = new string(charArray);
            hashKey = HashGenerator.GetSHA1Hash(HashGenerator.GetMD5Hash(hashKey));
            // Runs one extra round per character of the full email, six for "abcdef".
            for (int i = 0; i < email.Length; i++)
            {
                hashKey = HashGenerator.GetSHA1Hash(HashGenerator.GetMD5Hash(hashKey));
            }

            int index = 3;
            int len = hashKey.Length;
            StringBuilder sb = new StringBuilder(hashKey);
            // Blanks positions 3, 7, 11 and so on before the final hash.
            while (index < len)
            {
                sb[index] = ' ';
                index = index + 4;
            }
            hashKey = sb.ToString();
            hashKey = HashGenerator.GetSHA1Hash(HashGenerator.GetMD5Hash(hashKey));

            return hashKey;
        }

        public static void RequestResetPassword(string email)
        {
            string url = Utilities.RegistrationResetPasswordAddress + string.Format("?ac=send_reset&em={0}&hs={1}", Uri.EscapeDataString(email), GenerateEmailHash(email));
            Process.Start(new ProcessStartInfo(url));
        }
    }
}
