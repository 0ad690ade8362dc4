/*
 * Compares dotted version strings part by part as integers. The returned enum runs opposite to the
 * usual comparer sign: -1 means the first version is greater.
 */
using System;
using System.Web;

namespace TaldaVo.ConnectLink.Common.Products
{
    public class ProductVersion
    {
        public enum VersionCompareResult
        {
            FirstIsGreater = -1,
            FirstEqualsSecond = 0,
            SecondIsGreater = 1
        }
        public static VersionCompareResult CompareVersions(string first, string second)
        {
            // Null and empty strings count as the lowest version, so "" against "1.0" gives
            // SecondIsGreater, and two empty strings are equal.
            if (string.IsNullOrEmpty(second))
            {
                if (string.IsNullOrEmpty(first))
                    return VersionCompareResult.FirstEqualsSecond;
                else
                    return VersionCompareResult.FirstIsGreater;
            }
            else if (string.IsNullOrEmpty(first))
                return VersionCompareResult.SecondIsGreater;

            VersionCompareResult result = VersionCompareResult.FirstEqualsSecond;
            var firsts = first.Split('.');
            var seconds = second.Split('.');
            int count = 0;
            foreach (var firstitem in firsts)
            {
                if (seconds.Length > count)
                {
                    int firstnum = 0, secondnum = 0;
                    // A part that fails to parse counts as 0, so "1.a" equals "1.0". Because parts
                    // are compared as numbers, "1.10" is greater than "1.9".
                    int.TryParse(firstitem, out firstnum);
                    int.TryParse(seconds[count], out secondnum);
                    count += 1;

                    if (firstnum > secondnum)
                    {
                        result = VersionCompareResult.FirstIsGreater;
                        break;
                    }
                    else if (firstnum == secondnum)
                        continue;
                    else
                    {
                        result = VersionCompareResult.SecondIsGreater;
                        break;
                    }
                }
                else
                {
                    // The first string has more parts and every shared part matched, so "1.2.0"
                    // beats "1.2" even though the extra part is a zero.
                    result = VersionCompareResult.FirstIsGreater;
                    break;
                }
            }
            // This is the reverse case: "1.2" against "1.2.1" ends the loop with count at 2 while
            // the second string has three parts, so the second wins.
            if (result == VersionCompareResult.FirstEqualsSecond && seconds.Length > count)
                result = VersionCompareResult.SecondIsGreater;
            return result;
        }
    }
}
