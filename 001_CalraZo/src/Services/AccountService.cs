/*
 * Keeps the sign-in state on the device. The email, the bearer and refresh tokens, the VPN
 * password and the chosen protocol go into SecureStorage, while the bearer expiry and an account
 * flag go into plain Preferences. SaveAccountAsync wipes the secure store and then writes a new
 * account, and SaveTokensAsync replaces only the tokens and expiry after a refresh. Every secure
 * read goes through SecureGetAsync, which turns a read failure into null. ClearAccount removes
 * every key from both stores.
 */
using GhostMode.Core;
using Microsoft.Maui.Storage;
using PRIDALIN.RalteRio.Enums;

namespace CalraZo.Services;

public class AccountService
{
    private const string UserIdKey = "user_id";
    private const string AuthTokenKey = "auth_token";
    private const string RefreshTokenKey = "refresh_token";
    private const string VpnPasswordKey = "vpn_password";
    private const string SelectedProtocolKey = "selected_protocol";

    private const string HasAccountPrefKey = "has_account";
    private const string BearerExpiryPrefKey = "bearer_expiry_ts";

    public async Task SaveAccountAsync(string email, string bearerToken, DateTime bearerExpiry, string refreshToken)
    {
        // The wipe comes first so that the password and protocol of an earlier account do not
        // carry over, and its errors are ignored so a damaged store cannot block the new save.
        try { SecureStorage.RemoveAll(); } catch { }
        await SecureStorage.SetAsync(UserIdKey, email);
        await SecureStorage.SetAsync(AuthTokenKey, bearerToken);
        await SecureStorage.SetAsync(RefreshTokenKey, refreshToken);
        // The round-trip "O" format keeps the full date, time and kind, so IsTokenExpiredAsync can
        // read back the exact expiry.
        Preferences.Set(BearerExpiryPrefKey, bearerExpiry.ToString("O"));
        // The flag is written last, so if any secure write above throws, the account is not marked
        // as present.
        Preferences.Set(HasAccountPrefKey, true);
    }

    public async Task SaveTokensAsync(string bearerToken, DateTime bearerExpiry, string refreshToken)
    {
        await SecureStorage.SetAsync(AuthTokenKey, bearerToken);
        await SecureStorage.SetAsync(RefreshTokenKey, refreshToken);
        Preferences.Set(BearerExpiryPrefKey, bearerExpiry.ToString("O"));
    }

    /// <summary>
    /// This reads only the Preferences flag, so it can stay true after SecureGetAsync has wiped the
    /// secure values.
    /// </summary>
    public Task<bool> HasAccountAsync() =>
        Task.FromResult(Preferences.Get(HasAccountPrefKey, false));

    public Task<bool> IsTokenExpiredAsync() =>
        Task.FromResult(AccountStorageHelpers.IsTokenExpired(Preferences.Get(BearerExpiryPrefKey, null)));

    public async Task<string?> GetAuthTokenAsync() => await SecureGetAsync(AuthTokenKey);

    public async Task<string?> GetRefreshTokenAsync() => await SecureGetAsync(RefreshTokenKey);

    public async Task<string?> GetUserIdAsync() => await SecureGetAsync(UserIdKey);

    public async Task SavePasswordAsync(string password)
    {
        await SecureStorage.SetAsync(VpnPasswordKey, password);
    }

    public async Task<string?> GetPasswordAsync()
    {
        return await SecureGetAsync(VpnPasswordKey);
    }

    private static async Task<string?> SecureGetAsync(string key)
    {
        try
        {
            return await SecureStorage.GetAsync(key);
        }
        catch
        {
            // On Android, an app update can change the signing key, which breaks
            // EncryptedSharedPreferences decryption. Wipe and start fresh.
            SecureStorage.RemoveAll();
            // The wipe has already removed every secure key, so callers see this key, and later
            // reads of any key, as absent.
            return null;
        }
    }

    public async Task SaveSelectedProtocolAsync(int protocol)
    {
        await SecureStorage.SetAsync(SelectedProtocolKey, protocol.ToString());
    }

    public async Task<int> GetSelectedProtocolAsync()
    {
        var raw = await SecureGetAsync(SelectedProtocolKey);
        // A stored "2" returns 2, while a missing, unreadable or non-numeric value falls back to
        // IKEv2.
        return int.TryParse(raw, out var value) ? value : (int)VpnProtocolEnum.IKEv2;
    }

    /// <summary>
    /// Keys are removed one by one in both stores, and the call is synchronous with no wipe of
    /// unrelated secure entries.
    /// </summary>
    public void ClearAccount()
    {
        SecureStorage.Remove(UserIdKey);
        SecureStorage.Remove(AuthTokenKey);
        SecureStorage.Remove(RefreshTokenKey);
        SecureStorage.Remove(VpnPasswordKey);
        SecureStorage.Remove(SelectedProtocolKey);

        Preferences.Remove(BearerExpiryPrefKey);
        Preferences.Remove(HasAccountPrefKey);
    }
}
