/*
 * Checks that an email and a password were entered, posts them to the login endpoint, and on
 * success saves the returned tokens and the password through AccountService. It then replaces the
 * root page of the first window with a MainAppShell resolved from the service provider. SetLoading
 * brackets the request so the button stays disabled while it runs, and ShowError reports each kind
 * of failure in one label.
 */
using Microsoft.Extensions.DependencyInjection;
using CalraZo.Models.Api;
using CalraZo.Services;

namespace CalraZo.Pages;

/// <summary>
/// Signs in with email and password; on success stores the account tokens and password and
/// switches the window to the main shell.
/// </summary>
public partial class LoginPage : ContentPage
{
    private readonly AccountService _accountService;
    private readonly ApiClient _apiClient;
    private readonly IServiceProvider _serviceProvider;

    public LoginPage(AccountService accountService, ApiClient apiClient, IServiceProvider serviceProvider)
    {
        InitializeComponent();
        _accountService = accountService;
        _apiClient = apiClient;
        _serviceProvider = serviceProvider;
    }

    public void OnPasswordToggleTapped(object? sender, TappedEventArgs e)
    {
        // Flips masking; the label then names the action the next tap performs, so a masked field
        // shows "Show".
        PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
        PasswordToggleLabel.Text = PasswordEntry.IsPassword ? "Show" : "Hide";
    }

    private async void OnSignInClicked(object? sender, EventArgs e)
    {
        // Only the email is trimmed; the password is sent exactly as typed, including any leading
        // or trailing spaces.
        var email    = EmailEntry.Text?.Trim();
        var password = PasswordEntry.Text;

        if (string.IsNullOrWhiteSpace(email))
        {
            ShowError("Please enter your email address.");
            return;
        }

        if (string.IsNullOrWhiteSpace(password))
        {
            ShowError("Please enter your password.");
            return;
        }

        // Set after validation so that validation failures never touch the loading state; the
        // finally block resets it on every path out of the try, including the early return.
        SetLoading(true);

        try
        {
            var loginResponse = await _apiClient.PostAsync<ApiResponse<LoginData>>("authentication/login",
                new { Email = email, Password = password });

            // Success must be exactly true: a null response, a false or null Success, or missing
            // Data all fail, and the server's message is shown when there is one.
            if (loginResponse?.Success != true || loginResponse.Data is null)
            {
                ShowError(loginResponse?.Message ?? "Sign in failed. Check your email and password.");
                return;
            }

            // Both saves finish before the window switches, so the shell starts with the account
            // already stored.
            await _accountService.SaveAccountAsync(email, loginResponse.Data.BearerToken,
                loginResponse.Data.BearerExpiry, loginResponse.Data.RefreshToken);
            await _accountService.SavePasswordAsync(password);

            // Swapping the first window's Page discards this login page; the shell is resolved
            // only here rather than injected through the constructor.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                var window = Application.Current!.Windows[0];
                var shell = _serviceProvider.GetRequiredService<MainAppShell>();
                window.Page = shell;
                return shell;
            });
        }
        catch
        {
            // Any exception lands here, including failures while saving or switching pages, not
            // only network errors.
            ShowError("Something went wrong. Check your connection and try again.");
        }
        finally
        {
            SetLoading(false);
        }
    }

    private void SetLoading(bool isLoading)
    {
        SignInButton.IsEnabled      = !isLoading;
        LoadingIndicator.IsRunning  = isLoading;
        LoadingIndicator.IsVisible  = isLoading;

        // Starting a request hides the previous error; ending one leaves any newly shown error
        // visible.
        if (isLoading)
            ApiErrorLabel.IsVisible = false;
    }

    private async void OnRegisterTapped(object? sender, TappedEventArgs e)
    {
        await Launcher.OpenAsync("https://www.vpnservice.example/register");
    }

    private void ShowError(string message)
    {
        ApiErrorLabel.Text     = message;
        ApiErrorLabel.IsVisible = true;
    }
}
