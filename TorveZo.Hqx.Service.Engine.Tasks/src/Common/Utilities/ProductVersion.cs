namespace TorveZo.Hqx.Common.Utilities
{
    /// <summary>
    /// Compares dotted product versions such as "2.0.0.9869".
    /// </summary>
    public static class ProductVersion
    {
        public enum VersionCompareResult
        {
            CurrentVersionNewer,
            VersionsEqual,
            LatestVersionNewer
        }

        /// <summary>
        /// Compares field by field as numbers; a missing or non-numeric field counts as 0.
        /// </summary>
        public static VersionCompareResult CompareVersions(string currentVersion, string latestVersion)
        {
            var current = (currentVersion ?? string.Empty).Split('.');
            var latest = (latestVersion ?? string.Empty).Split('.');
            for (int i = 0; i < current.Length || i < latest.Length; i++)
            {
                int c = 0, l = 0;
                if (i < current.Length) int.TryParse(current[i], out c);
                if (i < latest.Length) int.TryParse(latest[i], out l);
                if (c != l)
                {
                    return l > c ? VersionCompareResult.LatestVersionNewer : VersionCompareResult.CurrentVersionNewer;
                }
            }
            return VersionCompareResult.VersionsEqual;
        }
    }
}
