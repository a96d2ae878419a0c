using System.Globalization;

namespace GhostMode.Core;

/// <summary>
/// Rules for reading the account values that the app keeps in storage.
/// </summary>
public static class AccountStorageHelpers
{
    /// <summary>
    /// Reads a stored bearer expiry, written in the round-trip "O" format. Null or text that does
    /// not parse counts as expired, so a damaged value sends the app to refresh or sign in again;
    /// otherwise the token is expired once its instant is no longer in the future.
    /// </summary>
    public static bool IsTokenExpired(string? storedExpiry)
    {
        if (!DateTime.TryParse(storedExpiry, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var expiry))
        {
            return true;
        }

        return expiry.ToUniversalTime() <= DateTime.UtcNow;
    }
}
