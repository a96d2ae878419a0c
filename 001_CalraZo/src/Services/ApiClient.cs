using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using CalraZo.Models.Api;

namespace CalraZo.Services;

public class ApiClient
{
    /// <summary>
    /// The trailing slash is needed so that relative endpoints are appended under /v1/ and do not
    /// replace it. The environment variable CALRAZO_API_URL, when set, points it elsewhere.
    /// </summary>
    private static readonly string BaseUrl =
        Environment.GetEnvironmentVariable("CALRAZO_API_URL") ?? "https://api.vpnservice.example/v1/";

    private readonly HttpClient _httpClient;
    private readonly AccountService _accountService;
    /// <summary>
    /// Serialises refreshes so that concurrent requests holding an expired token use the refresh
    /// token only once.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    public ApiClient(AccountService accountService)
    {
        _accountService = accountService;
        _httpClient = new HttpClient
        {
            BaseAddress = new Uri(BaseUrl),
            Timeout = TimeSpan.FromSeconds(15)
        };
    }

    public async Task<TResponse?> PostAsync<TResponse>(string endpoint, object? body = null)
    {
        var token = await ResolveTokenAsync();

        using var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
        // With no body, an empty JSON object is still sent.
        request.Content = JsonContent.Create(body ?? new { });
        ApplyAuthHeader(request, token);

        var response = await _httpClient.SendAsync(request);
        // A failure status with a body, or with an unknown length, does not throw. Its body is
        // parsed as TResponse so the caller receives the error payload.
        if (!response.IsSuccessStatusCode && response.Content.Headers.ContentLength == 0)
            response.EnsureSuccessStatusCode(); // no body to read — throw so caller sees the error
        return await response.Content.ReadFromJsonAsync<TResponse>();
    }

    public async Task<TResponse?> GetAsync<TResponse>(string endpoint)
    {
        var token = await ResolveTokenAsync();

        using var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
        ApplyAuthHeader(request, token);

        var response = await _httpClient.SendAsync(request);
        // Unlike PostAsync, any failure status throws here.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<TResponse>();
    }

    // VLESS
    public Task<ApiResponse<VlessConfigModel>?> GetVlessConfigAsync(string vpnId) =>
        GetAsync<ApiResponse<VlessConfigModel>>($"virtualPrivateNetworks/{vpnId}/vless-configuration");

    /// <summary>
    /// Ensures the bearer token is valid. If it has expired, uses the refresh token
    /// to obtain a new one automatically. Returns false if the refresh token is also
    /// expired (user must log in again).
    /// </summary>
    public async Task<bool> EnsureValidTokenAsync()
    {
        if (!await _accountService.IsTokenExpiredAsync())
        {
            return true;
        }

        // Also returns true when another call completed the renewal while this one waited on the
        // lock.
        return await TryRefreshTokenAsync() is not null;
    }

    private async Task<string?> ResolveTokenAsync()
    {
        var token = await _accountService.GetAuthTokenAsync();

        // If the access token is present but expired, renew it transparently
        // before sending the request so callers never see a 401.
        if (!string.IsNullOrEmpty(token) && await _accountService.IsTokenExpiredAsync())
        {
            // If renewal fails, the expired token is still sent and the server decides.
            token = await TryRefreshTokenAsync() ?? token;
        }

        return token;
    }

    private static void ApplyAuthHeader(HttpRequestMessage request, string? token)
    {
        if (!string.IsNullOrEmpty(token))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }

    /// <summary>
    /// Uses the stored refresh token to obtain a new bearer token and persists it.
    /// Returns the new bearer token, or null if the refresh token is invalid/expired.
    /// </summary>
    private async Task<string?> TryRefreshTokenAsync()
    {
        // Refresh posts through _httpClient directly, not PostAsync, so it never re-enters
        // ResolveTokenAsync.
        await _refreshLock.WaitAsync();
        try
        {
            // Re-check inside the lock — a concurrent call may have already refreshed.
            if (!await _accountService.IsTokenExpiredAsync())
            {
                // Returns the token saved by whichever call refreshed first.
                return await _accountService.GetAuthTokenAsync();
            }

            var refreshToken = await _accountService.GetRefreshTokenAsync();
            if (string.IsNullOrEmpty(refreshToken))
            {
                return null;
            }

            try
            {
                var response = await _httpClient.PostAsJsonAsync(
                    "authentication/refresh-token",
                    new { RefreshToken = refreshToken });

                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var result = await response.Content.ReadFromJsonAsync<ApiResponse<LoginData>>();
                // Tokens are saved only when the server reports success with data; otherwise the
                // stored tokens are left untouched.
                if (result?.Success != true || result.Data is null)
                {
                    return null;
                }

                await _accountService.SaveTokensAsync(
                    result.Data.BearerToken,
                    result.Data.BearerExpiry,
                    result.Data.RefreshToken);

                return result.Data.BearerToken;
            }
            catch
            {
                return null;
            }
        }
        finally
        {
            // Released in finally, so an exception before the inner try cannot leave every later
            // refresh blocked.
            _refreshLock.Release();
        }
    }
}
