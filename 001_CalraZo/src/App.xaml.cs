/*
 * Starts the app on a dark placeholder page, then picks which shell replaces it when
 * TriggerNavigationIfNeeded is called. EnsureNavigatedAsync checks for a stored account. If the
 * token has expired, it asks the API client to refresh it, then falls back to a silent login with
 * the stored credentials. Success swaps in MainAppShell from the service provider. No account,
 * failed refreshes or any exception lead to AppShell instead. Navigation runs only while window 0
 * still holds a ContentPage, so CreateWindow must have run first.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CalraZo.Models.Api;
using CalraZo.Pages;
using CalraZo.Services;

namespace CalraZo;

public partial class App : Application
{
    private readonly AccountService _accountService;
    private readonly ApiClient _apiClient;
    private readonly IServiceProvider _serviceProvider;

    public App(AccountService accountService, ApiClient apiClient, IServiceProvider serviceProvider)
    {
        InitializeComponent();
        _accountService = accountService;
        _apiClient = apiClient;
        _serviceProvider = serviceProvider;
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var loadingPage = new ContentPage
        {
            BackgroundColor = Color.FromArgb("#001a2e")
        };

        var window = new Window(loadingPage)
        {
            Width = 440,
            Height = 900,
            MinimumWidth = 400,
            MaximumWidth = 520,
            MinimumHeight = 640
        };

        return window;
    }

    public void TriggerNavigationIfNeeded()
    {
        // The ContentPage test means navigation happens only while the placeholder is showing;
        // once the page is no longer a ContentPage, later calls do nothing.
        if (Windows.Count > 0 && Windows[0].Page is ContentPage)
        {
            // The task is not awaited, so the caller returns at once; EnsureNavigatedAsync catches
            // its own exceptions.
            _ = EnsureNavigatedAsync();
        }
    }

    private async Task EnsureNavigatedAsync()
    {
        try
        {
            bool hasAccount = await _accountService.HasAccountAsync();

            if (hasAccount)
            {
                // Check if token is expired and try to refresh
                if (await _accountService.IsTokenExpiredAsync())
                {
                    bool refreshed = await _apiClient.EnsureValidTokenAsync();

                    if (!refreshed)
                    {
                        // Try silent re-login
                        refreshed = await TrySilentLoginAsync();
                    }

                    if (!refreshed)
                    {
                        // All refresh attempts failed, clear account
                        _accountService.ClearAccount();
                        NavigateToLogin();
                        return;
                    }
                }

                // Navigate to main app
                var mainShell = _serviceProvider.GetRequiredService<MainAppShell>();
                
                // The awaits above may resume off the UI thread, and the window's page must be set
                // on the main thread.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    var window = Current!.Windows[0];
                    window.Page = mainShell;
                    return mainShell;
                });
            }
            else
            {
                NavigateToLogin();
            }
        }
        catch (Exception)
        {
            // Any exception, including GetRequiredService throwing when MainAppShell is not
            // registered, ends on the login shell.
            NavigateToLogin();
        }
    }

    private void NavigateToLogin()
    {
        // Posted without waiting, so the method returns before the page actually changes.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Current!.Windows[0].Page = new AppShell();
        });
    }

    private async Task<bool> TrySilentLoginAsync()
    {
        var userId = await _accountService.GetUserIdAsync();
        var password = await _accountService.GetPasswordAsync();

        // Both values must be present; if either is missing or empty, the network call is skipped.
        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
        {
            return false;
        }

        try
        {
            var loginRequest = new
            {
                Email = userId,
                Password = password
            };

            // The stored user id is sent as the Email field of the login body.
            var loginResponse = await _apiClient.PostAsync<ApiResponse<LoginData>>(
                "authentication/login", loginRequest);

            // A response with Success false or null Data counts as a failure, the same as a thrown
            // exception.
            if (loginResponse?.Success == true && loginResponse.Data != null)
            {
                await _accountService.SaveTokensAsync(
                    loginResponse.Data.BearerToken,
                    loginResponse.Data.BearerExpiry,
                    loginResponse.Data.RefreshToken);
                
                return true;
            }
        }
        catch
        {
            // Silent login failed
        }

        return false;
    }
}
