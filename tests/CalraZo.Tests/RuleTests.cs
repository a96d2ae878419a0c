/*
 * Tests two static helpers directly, without starting the app: reading a stored token expiry and
 * formatting feature enum names.
 */
using GhostMode.Core;
using PRIDALIN.RalteRio.Enums;

namespace CalraZo.Tests;

public class RuleTests
{
    [Fact]
    public void IsTokenExpired_TreatsMissingDamagedAndPastExpiryAsExpired()
    {
        // Null and unparsable text count as expired, as does a past round-trip date; only a future
        // one counts as valid.
        Assert.True(AccountStorageHelpers.IsTokenExpired(null));
        Assert.True(AccountStorageHelpers.IsTokenExpired("not a date"));
        Assert.True(AccountStorageHelpers.IsTokenExpired(DateTime.UtcNow.AddMinutes(-1).ToString("O")));
        Assert.False(AccountStorageHelpers.IsTokenExpired(DateTime.UtcNow.AddMinutes(5).ToString("O")));
    }

    [Fact]
    public void ToFeatureName_TurnsUnderscoresIntoDotsAndKeepsPlainNames()
    {
        // The underscore becomes a dot, and a name without one is returned unchanged.
        Assert.Equal("VirtualPrivateNetworksController.Start", FeatureEnum.VirtualPrivateNetworksController_Start.ToFeatureName());
        Assert.Equal("System", FeatureEnum.System.ToFeatureName());
    }
}
