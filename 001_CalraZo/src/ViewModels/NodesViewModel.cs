using System.Collections.ObjectModel;
using CalraZo.Models.Api;
using CalraZo.Services;
using PRIDALIN.RalteRio.Enums;

namespace CalraZo.ViewModels;

/// <summary>
/// Nodes screen state: the signed-in user's nodes, whether a connection is up, and the last
/// outcome in words.
/// </summary>
public class NodesViewModel : BaseViewModel
{
    private readonly ApiClient _apiClient;
    private readonly AccountService _accountService;
    private readonly IVpnConnectService _vpnConnectService;
    private readonly IVlessService _vlessService;

    private bool _isConnected;
    private string? _statusMessage;

    public ObservableCollection<VpnNodeModel> Nodes { get; } = [];

    public bool IsConnected
    {
        get => _isConnected;
        private set => SetProperty(ref _isConnected, value);
    }

    public string? StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public Command<VpnNodeModel> ConnectCommand { get; }
    public Command DisconnectCommand { get; }
    public Command<VpnNodeModel> ShareLinkCommand { get; }

    public NodesViewModel(
        ApiClient apiClient,
        AccountService accountService,
        IVpnConnectService vpnConnectService,
        IVlessService vlessService)
    {
        _apiClient = apiClient;
        _accountService = accountService;
        _vpnConnectService = vpnConnectService;
        _vlessService = vlessService;

        ConnectCommand = new Command<VpnNodeModel>(async node => await ConnectAsync(node));
        DisconnectCommand = new Command(async () => await DisconnectAsync());
        ShareLinkCommand = new Command<VpnNodeModel>(async node => await CopyShareLinkAsync(node));
    }

    /// <summary>
    /// Lists the signed-in user's nodes and whether a connection is up. An API error becomes a
    /// message, since the page calls this from OnAppearing, where an exception is not caught.
    /// </summary>
    public async Task LoadAsync()
    {
        try
        {
            var response = await _apiClient.GetAsync<ApiResponse<List<VpnNodeModel>>>("virtualPrivateNetworks/mobile");
            if (response?.Success == true && response.Data is not null)
            {
                Nodes.Clear();
                foreach (var node in response.Data)
                {
                    Nodes.Add(node);
                }
            }
            else
            {
                StatusMessage = response?.Message ?? "Could not load your VPN nodes.";
            }

            await RefreshConnectionAsync();
        }
        catch
        {
            StatusMessage = "Could not load your VPN nodes. Check your connection and try again.";
        }
    }

    /// <summary>
    /// Connects with the protocol chosen in Settings: VLESS by node id, IKEv2 by the node's
    /// address with the stored sign-in.
    /// </summary>
    private async Task ConnectAsync(VpnNodeModel node)
    {
        var protocol = (VpnProtocolEnum)await _accountService.GetSelectedProtocolAsync();
        if (protocol == VpnProtocolEnum.VLess)
        {
            StatusMessage = await _vlessService.LaunchAsync(node.Id) switch
            {
                VlessLaunchResult.Launched => $"Connected to {node.Name} over VLESS.",
                VlessLaunchResult.NoClientInstalled => "No VLESS client is installed.",
                VlessLaunchResult.InvalidConfig => $"{node.Name} has no usable VLESS configuration.",
                _ => $"Could not connect to {node.Name}."
            };
        }
        else
        {
            var userId = await _accountService.GetUserIdAsync() ?? string.Empty;
            var password = await _accountService.GetPasswordAsync() ?? string.Empty;
            var result = await _vpnConnectService.ConnectAsync(node.ServerAddress, userId, password);
            StatusMessage = result == VpnConnectResult.Connected
                ? $"Connected to {node.Name} over IKEv2."
                : $"Could not connect to {node.Name}.";
        }

        await RefreshConnectionAsync();
    }

    /// <summary>
    /// Stops whichever connection is up.
    /// </summary>
    private async Task DisconnectAsync()
    {
        if (_vlessService.IsRunning)
        {
            await _vlessService.StopAsync();
        }
        else
        {
            await _vpnConnectService.DisconnectAsync();
        }

        await RefreshConnectionAsync();
        StatusMessage = IsConnected ? "Could not disconnect." : "Disconnected.";
    }

    private async Task CopyShareLinkAsync(VpnNodeModel node)
    {
        var link = await _vlessService.GetShareLinkAsync(node.Id);
        if (string.IsNullOrEmpty(link))
        {
            StatusMessage = $"No share link is available for {node.Name}.";
            return;
        }

        await Clipboard.Default.SetTextAsync(link);
        StatusMessage = $"Share link for {node.Name} copied.";
    }

    /// <summary>
    /// Either connection counts, as in SettingsViewModel: the platform VPN is asked only when
    /// VLESS is not running.
    /// </summary>
    private async Task RefreshConnectionAsync()
    {
        IsConnected = _vlessService.IsRunning || await _vpnConnectService.IsVpnActiveAsync();
    }
}
