namespace CalraZo.Services;

/// <summary>
/// The outcome of a platform VPN connect.
/// </summary>
public enum VpnConnectResult
{
    Connected,
    Failed
}

/// <summary>
/// The platform's own VPN (IKEv2 with EAP): connect with the user's credentials, disconnect, and
/// whether the connection is up.
/// </summary>
public interface IVpnConnectService
{
    Task<VpnConnectResult> ConnectAsync(string serverAddress, string username, string password);
    Task DisconnectAsync();
    Task<bool> IsVpnActiveAsync();
}
