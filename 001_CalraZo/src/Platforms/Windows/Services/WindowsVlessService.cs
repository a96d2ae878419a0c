/*
 * Runs a VLESS tunnel on Windows by fetching a node's parameters from the API, turning them into
 * an xray JSON config with a system-wide tun inbound, and starting it through XrayWindowsService.
 * The id of the launched node is kept in preferences, and IsRunning is read from that preference
 * alone, so LaunchAsync and StopAsync must keep it in step with xray. A new launch first stops any
 * running tunnel, so at most one node is active at a time. GetShareLinkAsync makes the same API
 * request but only returns the connection URL.
 */
using LibXray;
using CalraZo.Models.Api;
using CalraZo.Services;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalraZo.Platforms.Windows.Services;

/// <summary>
/// apiClient and xray come in through the primary constructor and are used directly as captured
/// parameters.
/// </summary>
public class WindowsVlessService(ApiClient apiClient, XrayWindowsService xray) : IVlessService
{
    /// <summary>
    /// The value stored is the vpnId of the last successful launch; it is removed on stop.
    /// </summary>
    private const string ConnectedNodePrefKey = "vless_connected_node_id";

    /// <summary>
    /// True whenever a node id is stored, whatever the actual state of the xray instance.
    /// </summary>
    public bool IsRunning => !string.IsNullOrEmpty(Microsoft.Maui.Storage.Preferences.Get(ConnectedNodePrefKey, null));

    public async Task<VlessLaunchResult> LaunchAsync(string vpnId)
    {
        // StopAsync clears the preference even when stopping xray throws, so the relaunch always
        // begins from a not-running state.
        if (IsRunning) await StopAsync();

        ApiResponse<VlessConfigModel>? configResponse;
        // A thrown exception maps to Failed, while a response that arrives but is unsuccessful or
        // has no data maps to InvalidConfig.
        try { configResponse = await apiClient.GetVlessConfigAsync(vpnId); }
        catch { return VlessLaunchResult.Failed; }

        if (configResponse?.Success != true || configResponse.Data is null)
            return VlessLaunchResult.InvalidConfig;

        var cfg = configResponse.Data;
        var configDir = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
        var configJson = BuildXrayConfig(cfg);

        // The preference is written only after xray reports success, so a failed start leaves
        // IsRunning false.
        var result = await xray.StartFromJsonAsync(configDir, configJson, "");
        if (!result.Success) return VlessLaunchResult.Failed;

        Microsoft.Maui.Storage.Preferences.Set(ConnectedNodePrefKey, vpnId);
        return VlessLaunchResult.Launched;
    }

    public async Task StopAsync()
    {
        // Exceptions are swallowed so that the preference is always removed below.
        try { await xray.StopAsync(); }
        catch { }
        Microsoft.Maui.Storage.Preferences.Remove(ConnectedNodePrefKey);
    }

    public async Task<string?> GetShareLinkAsync(string vpnId)
    {
        try
        {
            var response = await apiClient.GetVlessConfigAsync(vpnId);
            // Yields null on an exception, an unsuccessful response, or missing data.
            return response?.Success == true ? response.Data?.ConnectionUrl : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// WhenWritingNull drops null members, such as flow when empty and the stream settings that
    /// don't match the network. CamelCase leaves the already lower-case anonymous names unchanged,
    /// and it does not touch dictionary keys, so the ws "Host" header keeps its capital.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Builds the xray config JSON from the API's vless parameters: a tun inbound, the vless
    /// proxy plus direct/block outbounds, and the routing rules.
    /// </summary>
    private static string BuildXrayConfig(VlessConfigModel cfg)
    {
        // The anonymous object's property names become the JSON keys of the xray config.
        var config = new
        {
            log = new { loglevel = "warning" },
            inbounds = new object[]
            {
                new
                {
                    tag = "tun-in",
                    protocol = "tun",
                    settings = new
                    {
                        name = "xraytun" + Guid.NewGuid().ToString("N")[..6],
                        mtu = 9000,
                        gateway = new[] { "172.18.0.1/30" },
                        autoSystemRoutingTable = new[] { "0.0.0.0/0", "::/0" },
                        autoOutboundsInterface = "auto"
                    },
                    sniffing = new { enabled = true, destOverride = new[] { "http", "tls", "quic" }, routeOnly = false }
                }
            },
            outbounds = new object[]
            {
                new
                {
                    // Listed first, this outbound is xray's default, so traffic that matches
                    // neither routing rule goes through the proxy.
                    tag = "proxy",
                    protocol = "vless",
                    settings = new
                    {
                        vnext = new[]
                        {
                            new
                            {
                                address = cfg.Host,
                                port = cfg.Port,
                                users = new[]
                                {
                                    new
                                    {
                                        // An empty Encryption becomes "none", and an empty Flow
                                        // becomes null, which JsonOpts then omits from the output.
                                        id = cfg.UserId,
                                        encryption = string.IsNullOrEmpty(cfg.Encryption) ? "none" : cfg.Encryption,
                                        flow = string.IsNullOrEmpty(cfg.Flow) ? null : cfg.Flow
                                    }
                                }
                            }
                        }
                    },
                    streamSettings = BuildStreamSettings(cfg)
                },
                new { tag = "direct", protocol = "freedom" },
                new { tag = "block",  protocol = "blackhole" }
            },
            routing = new
            {
                domainStrategy = "AsIs",
                rules = new object[]
                {
                    // Block UDP 443 (QUIC).
                    new { type = "field", network = "udp", port = "443", outboundTag = "block" },
                    // Keep LAN/loopback/local-range traffic off the tunnel entirely.
                    new
                    {
                        type = "field",
                        outboundTag = "direct",
                        ip = new[]
                        {
                            "10.0.0.0/8",
                            "172.16.0.0/12",
                            "192.168.0.0/16",
                            "127.0.0.0/8",
                            "169.254.0.0/16",
                            "100.64.0.0/10",
                            "::1/128",
                            "fc00::/7",
                            "fe80::/10",
                        }
                    }
                }
            }
        };

        // Serialized with JsonOpts so that null-valued settings disappear instead of being emitted
        // as JSON nulls.
        return System.Text.Json.JsonSerializer.Serialize(config, JsonOpts);
    }

    private static object BuildStreamSettings(VlessConfigModel cfg)
    {
        // Missing values default to "tcp" and "none", and both are lower-cased, so "WS" and "TLS"
        // yield network "ws" with both tlsSettings and wsSettings present and xhttpSettings null.
        var networkType = string.IsNullOrEmpty(cfg.Network) ? "tcp" : cfg.Network.ToLowerInvariant();
        var security = string.IsNullOrEmpty(cfg.Security) ? "none" : cfg.Security.ToLowerInvariant();

        // With TLS, the Sni becomes the server name and certificate checks stay enabled.
        object? tlsSettings = security == "tls"
            ? new { serverName = cfg.Sni, allowInsecure = false, fingerprint = "chrome" }
            : null;

        // The path defaults to "/", and the Host header falls back to Sni when WsHost is empty.
        object? wsSettings = networkType == "ws"
            ? new
            {
                path = string.IsNullOrEmpty(cfg.Path) ? "/" : cfg.Path,
                headers = new System.Collections.Generic.Dictionary<string, string>
                {
                    ["Host"] = string.IsNullOrEmpty(cfg.WsHost) ? cfg.Sni : cfg.WsHost
                }
            }
            : null;

        // Uses the same fallbacks as ws, but the host goes in a plain field instead of a header.
        object? xhttpSettings = networkType == "xhttp"
            ? new
            {
                path = string.IsNullOrEmpty(cfg.Path) ? "/" : cfg.Path,
                host = string.IsNullOrEmpty(cfg.WsHost) ? cfg.Sni : cfg.WsHost
            }
            : null;

        // Of the three settings blocks, only the one that matches security or network is non-null;
        // the rest are dropped during serialization.
        return new
        {
            network = networkType,
            security,
            tlsSettings,
            wsSettings,
            xhttpSettings
        };
    }
}
