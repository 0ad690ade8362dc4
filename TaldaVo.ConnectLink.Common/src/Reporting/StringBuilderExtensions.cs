/*
 * Adds string-style EndsWith and Substring helpers to StringBuilder, so callers can test or cut
 * its contents without first turning the whole builder into a string. Both helpers read the
 * builder's characters by index.
 */
using System.Text;

namespace TaldaVo.ConnectLink.Common.Reporting
{
    public static class StringBuilderExtensions
    {
        public static bool EndsWith(this StringBuilder sb, string text)
        {
            if (sb.Length < text.Length) return false;

            var start = sb.Length;
            var tLength = text.Length;

            // Compares from the end backwards. For "report.txt" and ".txt", i=1 compares 't' with
            // sb[9], and the loop stops at the first mismatch. An empty text matches.
            for (var i = 1; i <= tLength; i++)
            {
                if (text[tLength - i] != sb[start - i])
                    return false;
            }
            return true;
        }

        public static string Substring(this StringBuilder sb, int start, int count)
        {
            // A range that runs past the end gives an empty string, not an exception: length 5,
            // start 3, count 3 gives 6 > 5.
            if (sb.Length < start || sb.Length < start+count)
            {
                return string.Empty;
            }

            var returnStr = new StringBuilder(count);
            for (var i = 0; i < count; i++)
            {
                returnStr.Append(sb[start+i]);
            }
            return returnStr.ToString();
        }
    }
}
