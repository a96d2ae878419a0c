namespace CalraZo.Services;

/// <summary>
/// The outcome of starting a VLESS connection.
/// </summary>
public enum VlessLaunchResult
{
    Launched,
    NoClientInstalled,
    InvalidConfig,
    Failed
}

/// <summary>
/// Connects to a node over VLESS and gives its share link.
/// </summary>
public interface IVlessService
{
    bool IsRunning { get; }
    Task<VlessLaunchResult> LaunchAsync(string vpnId);
    Task StopAsync();
    Task<string?> GetShareLinkAsync(string vpnId);
}
