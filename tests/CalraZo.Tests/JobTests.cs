/*
 * Drives the app end to end through an AppSession, which starts it, feeds it text commands such as
 * tap, type and tab, and returns the rendered screen as text for the asserts to search. Account
 * state lives in the AccountService resolved from MauiProgram.Services, so tests read and
 * overwrite the stored tokens, expiry and password directly, then call Restart to make the app act
 * on them. Connection tests read the Xray config written under the session's DataDir. The IKEv2
 * test puts an executable named powershell first on PATH to see whether a process ran.
 */
using System.Text.Json;
using CalraZo.Models.Api;
using CalraZo.Platforms.Windows.Services;
using CalraZo.Services;
using CalraZo.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace CalraZo.Tests;

public class JobTests
{
    /// <summary>
    /// This is the exact text the share-link test expects on the clipboard after tapping the first
    /// Share link; its id, host and sni match what the VLESS test reads back from the written
    /// config.
    /// </summary>
    private const string LondonLink =
        "vless://5b1e7a52-3c2d-4f7e-9a51-0c9d2e4b6a11@lon-1.vpn.example:443?encryption=none&security=tls&sni=lon-1.vpn.example&type=ws&path=%2Fvless#London";

    /// <summary>
    /// It is resolved on every access rather than cached, so it follows whichever provider
    /// MauiProgram.Services holds at that moment; every test here reads it only after
    /// AppSession.Start.
    /// </summary>
    private static AccountService Account => MauiProgram.Services!.GetRequiredService<AccountService>();

    [Fact]
    public async Task Start_ShowsLoginOrMainShellFromTheStoredAccount()
    {
        var session = AppSession.Start();
        Assert.StartsWith("== AppShell", session.Screen);
        Assert.StartsWith("== MainAppShell", session.SignIn("alice@example.com", "alice-pass-1"));

        // Restart keeps the stored account, so a token that is still valid goes straight to the
        // main shell.
        Assert.StartsWith("== MainAppShell", session.Restart().Screen);

        // An expired token that refreshes: the new token is stored.
        var oldToken = await Account.GetAuthTokenAsync();
        // The token and refresh token stay the same, but the expiry is set a minute in the past,
        // so the next start must take the refresh path.
        await Account.SaveTokensAsync(oldToken!, DateTime.UtcNow.AddMinutes(-1), (await Account.GetRefreshTokenAsync())!);
        Assert.StartsWith("== MainAppShell", session.Restart().Screen);
        Assert.NotEqual(oldToken, await Account.GetAuthTokenAsync());
        Assert.False(await Account.IsTokenExpiredAsync());

        // The refresh is refused, but the stored password signs in again.
        await Account.SaveTokensAsync("stale", DateTime.UtcNow.AddMinutes(-1), "refused");
        Assert.StartsWith("== MainAppShell", session.Restart().Screen);
        Assert.False(await Account.IsTokenExpiredAsync());

        // Both refused: the account is cleared.
        await Account.SaveTokensAsync("stale", DateTime.UtcNow.AddMinutes(-1), "refused");
        // This overwrites the password that the previous step used to sign in again, so neither
        // recovery path can succeed.
        await Account.SavePasswordAsync("wrong");
        Assert.StartsWith("== AppShell", session.Restart().Screen);
        Assert.False(await Account.HasAccountAsync());
    }

    [Fact]
    public async Task SignIn_ChecksFieldsShowsServerErrorsAndStoresTheAccount()
    {
        var session = AppSession.Start();
        // Checks run in order: an empty email is reported before the password is looked at, and
        // the server rejects bad credentials only once both fields are filled.
        Assert.Contains("Please enter your email address.", session.Run("tap SignInButton"));
        Assert.Contains("Please enter your password.", session.Run("type EmailEntry alice@example.com", "tap SignInButton"));
        Assert.Contains("Invalid email or password.", session.SignIn("alice@example.com", "wrong"));

        // The toggle shows the typed text in plain form, then the Hide tap masks it again as one
        // asterisk per character, five for the five-letter password.
        Assert.Contains("[entry PasswordEntry] wrong", session.Run("tap PasswordToggleLabel"));
        Assert.Contains("Hide (tap)", session.Screen);
        Assert.Contains("[entry PasswordEntry] *****", session.Run("tap \"Hide\""));

        session.Run("tap \"Register\"");
        // Register opens the sign-up address through the app's launcher instead of navigating
        // inside the app; LastOpened records that URI.
        Assert.Equal("https://www.vpnservice.example/register", session.App.Launcher.LastOpened?.ToString());

        Assert.StartsWith("== MainAppShell", session.SignIn("alice@example.com", "alice-pass-1"));
        // A successful sign-in stores the email as the user id and also keeps the password, which
        // the restart test later relies on to sign in again.
        Assert.Equal("alice@example.com", await Account.GetUserIdAsync());
        Assert.Equal("alice-pass-1", await Account.GetPasswordAsync());
    }

    [Fact]
    public async Task Nodes_ListsOnlyTheUsersNodesAndShowsApiErrors()
    {
        var session = AppSession.Start();
        var screen = session.SignIn("alice@example.com", "alice-pass-1");
        Assert.Contains("London", screen);
        Assert.Contains("Amsterdam", screen);
        // Alice's list holds only her two nodes; Frankfurt belongs to bob in the connect test.
        Assert.DoesNotContain("Frankfurt", screen);

        // These tokens expire five minutes ahead, so no refresh is tried and the node request
        // itself is refused; switching tabs away and back reloads the list.
        await Account.SaveTokensAsync("unknown", DateTime.UtcNow.AddMinutes(5), "unknown");
        Assert.Contains("Could not load your VPN nodes.", session.Run("tab Settings", "tab Nodes"));
    }

    [Fact]
    public void VlessConnect_HandsXrayTheNodesConfigAndLocksSettingsUntilDisconnect()
    {
        var session = AppSession.Start();
        session.SignIn("alice@example.com", "alice-pass-1");
        // Choosing VLESS before returning to Nodes makes Connect go through Xray instead of IKEv2
        // / EAP, which the settings test shows is the starting choice.
        session.Run("tab Settings", "tap \"VLESS (Xray)\"", "tab Nodes");

        // #1 picks the first Connect button, London; the written outbound must mirror LondonLink:
        // ws transport over tls, with host and sni taken from the link and no flow, since the link
        // has none.
        Assert.Contains("Connected to London over VLESS.", session.Run("tap \"Connect\" #1"));
        var london = Outbound(session);
        Assert.Equal("lon-1.vpn.example", london.GetProperty("settings").GetProperty("vnext")[0].GetProperty("address").GetString());
        Assert.Equal(443, london.GetProperty("settings").GetProperty("vnext")[0].GetProperty("port").GetInt32());
        var user = london.GetProperty("settings").GetProperty("vnext")[0].GetProperty("users")[0];
        Assert.Equal("5b1e7a52-3c2d-4f7e-9a51-0c9d2e4b6a11", user.GetProperty("id").GetString());
        Assert.False(user.TryGetProperty("flow", out _));
        var stream = london.GetProperty("streamSettings");
        Assert.Equal("lon-1.vpn.example", stream.GetProperty("wsSettings").GetProperty("headers").GetProperty("Host").GetString());
        Assert.Equal("lon-1.vpn.example", stream.GetProperty("tlsSettings").GetProperty("serverName").GetString());

        // The second node uses xhttp, and its host differs from the node's own address.
        session.Run("tap \"Connect\" #2");
        var xhttp = Outbound(session).GetProperty("streamSettings").GetProperty("xhttpSettings");
        Assert.Equal("/", xhttp.GetProperty("path").GetString());
        Assert.Equal("cdn.ams-1.vpn.example", xhttp.GetProperty("host").GetString());

        var settings = session.Run("tab Settings");
        Assert.Contains("Disconnect from your VPN before changing the protocol.", settings);
        Assert.Contains("Disabled", session.Run("tap \"IKEv2 / EAP\""));
        // Executing the command on the UI thread bypasses the disabled button; the protocol must
        // still read VLESS, so the view model itself keeps the lock.
        var viewModel = session.OnUi(() => (SettingsViewModel)session.App.CurrentPage!.BindingContext);
        session.OnUi(() => { viewModel.SelectProtocolCommand.Execute(viewModel.Protocols[0]); return 0; });
        Assert.Contains("Protocol: VLESS (Xray)", session.Run("show"));

        var nodes = session.Run("tab Nodes", "tap \"Disconnect\"");
        Assert.Contains("Not connected", nodes);
        Assert.DoesNotContain("Disconnect from your VPN", session.Run("tab Settings"));

        // A node the API does not give this user fails.
        session.Run("tab Nodes");
        session.OnUi(() =>
        {
            ((NodesViewModel)session.App.CurrentPage!.BindingContext).ConnectCommand.Execute(new VpnNodeModel { Id = "fra-1", Name = "Frankfurt" });
            return 0;
        });
        Assert.Contains("Could not connect to Frankfurt.", session.Run("show"));

        // A plain tcp node gets no tls settings and keeps its flow.
        session.Run("tab Settings", "tap \"Sign out\"");
        session.SignIn("bob@example.com", "bob-pass-2");
        // VLESS is chosen again for bob before connecting, and a Connect tap without a number hits
        // his node.
        session.Run("tab Settings", "tap \"VLESS (Xray)\"", "tab Nodes", "tap \"Connect\"");
        var frankfurt = Outbound(session);
        Assert.False(frankfurt.GetProperty("streamSettings").TryGetProperty("tlsSettings", out _));
        Assert.Equal("xtls-rprx-vision", frankfurt.GetProperty("settings").GetProperty("vnext")[0].GetProperty("users")[0].GetProperty("flow").GetString());
    }

    [Fact]
    public async Task ShareLink_CopiesTheNodesVlessLink()
    {
        var session = AppSession.Start();
        session.SignIn("alice@example.com", "alice-pass-1");
        Assert.Contains("Share link for London copied.", session.Run("tap \"Share link\" #1"));
        Assert.Equal(LondonLink, await session.App.Clipboard.GetTextAsync());
    }

    [Fact]
    public async Task Ikev2Connect_RefusesBadInputWithoutRunningAProcessAndReportsFailure()
    {
        // Writes an executable shell script named powershell that appends to a marker file and
        // exits 1, then puts its directory first on PATH. Any attempt to run powershell leaves the
        // marker behind, and SetUnixFileMode ties the test to Unix.
        var bin = Directory.CreateTempSubdirectory("calrazo-bin").FullName;
        var marker = Path.Combine(bin, "ran");
        var fake = Path.Combine(bin, "powershell");
        await File.WriteAllTextAsync(fake, $"#!/bin/sh\necho ran >> '{marker}'\nexit 1\n");
        File.SetUnixFileMode(fake, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", $"{bin}:{path}");
        try
        {
            var service = new WindowsVpnConnectService();
            // The host holds quotes and a semicolon, the user a CR LF and the password a bell
            // character; each returns Failed, and the missing marker shows that none of them
            // reached the script.
            Assert.Equal(VpnConnectResult.Failed, await service.ConnectAsync("vpn.example' ; calc '", "alice", "pw"));
            Assert.Equal(VpnConnectResult.Failed, await service.ConnectAsync("lon-1.vpn.example", "alice\r\n", "pw"));
            Assert.Equal(VpnConnectResult.Failed, await service.ConnectAsync("lon-1.vpn.example", "alice", "pw\u0007"));
            Assert.False(File.Exists(marker));

            var session = AppSession.Start();
            session.SignIn("alice@example.com", "alice-pass-1");
            // Valid input does run the script, and its exit code 1 comes out as the connect
            // failure message.
            Assert.Contains("Could not connect to London.", session.Run("tap \"Connect\" #1"));
            Assert.True(File.Exists(marker));
        }
        finally
        {
            // PATH is restored in finally so that later tests in the same process do not pick up
            // the script.
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public async Task Settings_ShowsAndKeepsTheProtocolChoiceAndSignsOut()
    {
        var session = AppSession.Start();
        session.SignIn("alice@example.com", "alice-pass-1");
        var screen = session.Run("tab Settings");
        Assert.Contains("Signed in as alice@example.com", screen);
        Assert.Contains("Protocol: IKEv2 / EAP", screen);

        Assert.Contains("Protocol: VLESS (Xray)", session.Run("tap \"VLESS (Xray)\""));
        // The choice survives Restart, so it is stored rather than held only in the view model.
        session = session.Restart();
        Assert.Contains("Protocol: VLESS (Xray)", session.Run("tab Settings"));

        Assert.StartsWith("== AppShell", session.Run("tap \"Sign out\""));
        Assert.False(await Account.HasAccountAsync());
    }

    [Fact]
    public async Task ApiClient_RefreshesAnExpiredTokenOnceWhenCallsRace()
    {
        var session = AppSession.Start();
        session.SignIn("alice@example.com", "alice-pass-1");
        var oldToken = await Account.GetAuthTokenAsync();
        await Account.SaveTokensAsync(oldToken!, DateTime.UtcNow.AddMinutes(-1), (await Account.GetRefreshTokenAsync())!);

        var api = MauiProgram.Services!.GetRequiredService<ApiClient>();
        // Both calls start before either finishes and meet the expired token together; each must
        // still return alice's two nodes, and the stored token must change.
        var calls = await Task.WhenAll(
            api.GetAsync<ApiResponse<List<VpnNodeModel>>>("virtualPrivateNetworks/mobile"),
            api.GetAsync<ApiResponse<List<VpnNodeModel>>>("virtualPrivateNetworks/mobile"));

        Assert.All(calls, response => Assert.Equal(2, response!.Data!.Count));
        Assert.NotEqual(oldToken, await Account.GetAuthTokenAsync());
    }

    /// <summary>
    /// Returns the first outbound from config.json under DataDir/app; Clone lets the element
    /// outlive the document that the using disposes.
    /// </summary>
    private static JsonElement Outbound(AppSession session)
    {
        using var config = JsonDocument.Parse(File.ReadAllText(Path.Combine(session.DataDir, "app", "config.json")));
        return config.RootElement.GetProperty("outbounds")[0].Clone();
    }
}
