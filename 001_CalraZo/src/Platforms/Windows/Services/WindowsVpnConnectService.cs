/*
 * Connects through an IKEv2 profile by shelling out to PowerShell and rasdial. Each connect
 * validates the server and the credentials, deletes and rebuilds the profile, captures the EAP XML
 * that the script prints, and hands it to RasEapCredentials together with the credentials before
 * dialing. The connected server is written to preferences only after rasdial succeeds and is
 * removed on disconnect. All of the external processes go through RunAsync, which returns the exit
 * code and standard output.
 */
using CalraZo.Services;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace CalraZo.Platforms.Windows.Services;

/// <summary>
/// Creates an IKEv2 VPN profile with EAP authentication, stores the user's EAP credentials
/// for it and dials it with rasdial.
/// </summary>
public class WindowsVpnConnectService : IVpnConnectService
{
    private const string ProfileName = "RalteRio Client";
    private const string ConnectedServerPrefKey = "vpn_connected_server";
    /// <summary>
    /// Accepts either a hostname made of letters, digits, hyphens and dots that starts and ends
    /// alphanumerically, or a hex/colon/dot address with optional brackets; quotes and spaces never
    /// match, which matters because the address is placed inside single quotes in the script.
    /// </summary>
    private static readonly Regex ValidServer = new(@"^[a-zA-Z0-9]([a-zA-Z0-9\-\.]*[a-zA-Z0-9])?$|^\[?[0-9a-fA-F:.]+\]?$", RegexOptions.Compiled);

    public async Task<VpnConnectResult> ConnectAsync(string serverAddress, string username, string password)
    {
        // A null address becomes "", which fails both patterns.
        if (!ValidServer.IsMatch(serverAddress ?? ""))
            return VpnConnectResult.Failed;

        // Reject control characters that could split connection parameters.
        if (ContainsControlChars(username) || ContainsControlChars(password))
            return VpnConnectResult.Failed;

        try
        {
            // Recreate from scratch each connect so the EAP config always matches current settings.
            await RunPowerShellAsync(
                $"Remove-VpnConnection -Name '{ProfileName}' -Force -ErrorAction SilentlyContinue");

            // With ErrorActionPreference set to Stop, any cmdlet error jumps to the catch and
            // exits with 1; Add-VpnConnection's output goes to Out-Null, so stdout carries only
            // the EAP XML.
            string script =
                $"$ErrorActionPreference = 'Stop'; " +
                $"try {{ $eap = New-EapConfiguration; Add-VpnConnection -Name '{ProfileName}' -ServerAddress '{serverAddress}' -TunnelType Ikev2 -AuthenticationMethod Eap -EapConfigXmlStream $eap.EapConfigXmlStream -EncryptionLevel Required -RememberCredential -Force | Out-Null; Write-Output $eap.EapConfigXmlStream.OuterXml }} catch {{ exit 1 }}";

            // xmlOut is the script's whole standard output and is passed on unchanged.
            var (exit, xmlOut) = await RunPowerShellAsync(script);
            if (exit != 0) return VpnConnectResult.Failed;

            // Store the credentials for the profile before rasdial so no credential dialog is shown.
            try
            {
                RasEapCredentials.SetEapUserData(ProfileName, xmlOut, username, password);
            }
            catch
            {
                return VpnConnectResult.Failed;
            }

            // Dialing with only the profile name relies on the credentials stored just above.
            var (dialExit, _) = await RunAsync("rasdial", ProfileName);
            if (dialExit != 0) return VpnConnectResult.Failed;

            // Reached only after rasdial exits with 0, so a failed dial leaves no server recorded.
            Microsoft.Maui.Storage.Preferences.Set(ConnectedServerPrefKey, serverAddress);
            return VpnConnectResult.Connected;
        }
        catch
        {
            // Also catches a failure to start a process, which RunAsync raises as
            // InvalidOperationException.
            return VpnConnectResult.Failed;
        }
    }

    public async Task DisconnectAsync()
    {
        try
        {
            // rasdial's exit code is ignored here, so the preference is removed unless running
            // rasdial throws.
            await RunAsync("rasdial", ProfileName, "/disconnect");
            Microsoft.Maui.Storage.Preferences.Remove(ConnectedServerPrefKey);
        }
        catch { }
    }

    public async Task<bool> IsVpnActiveAsync()
    {
        try
        {
            var (exitCode, output) = await RunAsync("rasdial");
            // With no arguments, rasdial lists the active connections; this checks for a
            // case-insensitive match of the profile name anywhere in that output.
            return exitCode == 0 && output.Contains(ProfileName, StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    /// <summary>
    /// Rejects characters below 0x20, such as tab, CR and LF, and DEL (0x7F); a null string counts
    /// as clean.
    /// </summary>
    private static bool ContainsControlChars(string? s) =>
        s != null && s.Any(c => c < 0x20 || c == 0x7F);

    /// <summary>
    /// The whole script goes to -Command as a single ArgumentList entry.
    /// </summary>
    private static Task<(int exitCode, string output)> RunPowerShellAsync(string script) =>
        RunAsync("powershell", "-NoProfile", "-NonInteractive", "-Command", script);

    private static async Task<(int exitCode, string output)> RunAsync(string exe, params string[] args)
    {
        var psi = new ProcessStartInfo(exe)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        // Use ArgumentList rather than Arguments to avoid manual escaping of PowerShell scripts.
        foreach (var a in args) psi.ArgumentList.Add(a);

        // A null from Process.Start becomes an exception, which callers turn into a failure result
        // or false.
        using var proc = Process.Start(psi)
            ?? throw new InvalidOperationException($"Could not start {exe}");
        // Standard output is read to the end before waiting for exit; only stdout is returned,
        // never stderr.
        var output = await proc.StandardOutput.ReadToEndAsync();
        await proc.WaitForExitAsync();
        return (proc.ExitCode, output);
    }
}
