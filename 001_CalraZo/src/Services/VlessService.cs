using Microsoft.Maui.ApplicationModel;
using CalraZo.Models.Api;

namespace CalraZo.Services;

/// <summary>
/// Launches an external VLESS-capable client (Shadowrocket).
/// </summary>
public class VlessService : IVlessService
{
    public bool IsRunning => false;

    public async Task<VlessLaunchResult> LaunchAsync(string vpnId)
    {
        try
        {
            // A false result from OpenAsync and a thrown exception both map to NoClientInstalled.
            return await Launcher.OpenAsync("shadowrocket://")
                ? VlessLaunchResult.Launched
                : VlessLaunchResult.NoClientInstalled;
        }
        catch
        {
            return VlessLaunchResult.NoClientInstalled;
        }
    }

    public Task StopAsync()
    {
        return Task.CompletedTask;
    }

    public Task<string?> GetShareLinkAsync(string vpnId)
    {
        return Task.FromResult<string?>(null);
    }
}
