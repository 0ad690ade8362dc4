using TorveZo.Hqx.Common.Utilities;
using Xunit;
using static TorveZo.Hqx.Common.Utilities.ProductVersion;

public class ProductVersionTests
{
    // The tray notifier offers an update only when the latest version compares newer.
    [Theory]
    [InlineData("2.0.0.9", "2.0.0.10", VersionCompareResult.LatestVersionNewer)]
    [InlineData("2.1", "2.0.9.9", VersionCompareResult.CurrentVersionNewer)]
    [InlineData("2.0", "2.0.0.0", VersionCompareResult.VersionsEqual)]
    public void ComparesFieldByFieldAsNumbers(string current, string latest, VersionCompareResult expected)
    {
        Assert.Equal(expected, ProductVersion.CompareVersions(current, latest));
    }
}
