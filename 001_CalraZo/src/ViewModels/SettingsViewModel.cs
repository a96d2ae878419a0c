/*
 * Holds the state of the settings screen: the two protocol options, the saved choice, whether a
 * VPN is connected and the signed-in email. RefreshAsync loads all three values from storage and
 * the services. SelectProtocolCommand saves a choice before updating SelectedProtocol. Changing
 * IsConnected locks or unlocks the protocol choice by updating the command's CanExecute and each
 * option's IsEnabled. SignOut clears the stored account.
 */
using CalraZo.Models;
using CalraZo.Services;
using PRIDALIN.RalteRio.Enums;

namespace CalraZo.ViewModels;

public class SettingsViewModel : BaseViewModel
{
    private readonly AccountService _accountService;
    private readonly IVpnConnectService _vpnConnectService;
    private readonly IVlessService _vlessService;

    private VpnProtocolEnum _selectedProtocol;
    private bool _isConnected;
    private string? _email;

    public List<ProtocolOption> Protocols { get; } =
    [
        new ProtocolOption
        {
            Protocol = VpnProtocolEnum.IKEv2,
            Name = "IKEv2 / EAP",
            Description = "Native platform VPN. Fast, stable and built into Android and iOS. Best for everyday use.",
            IsAvailable = true,
            IsEnabled = true
        },
        new ProtocolOption
        {
            Protocol = VpnProtocolEnum.VLess,
            Name = "VLESS (Xray)",
            Description = "Lightweight proxy protocol powered by Xray-core. Great for restricted networks and DPI bypass.",
            IsAvailable = true,
            IsEnabled = true
        }
    ];

    public VpnProtocolEnum SelectedProtocol
    {
        get => _selectedProtocol;
        private set
        {
            // SetProperty returns true only when the value really changed, so the display name is
            // re-announced only then.
            if (SetProperty(ref _selectedProtocol, value))
            {
                OnPropertyChanged(nameof(SelectedProtocolDisplay));
            }
        }
    }

    /// <summary>
    /// If the stored number matches no option, for example a cast of 7, the display falls back to
    /// the IKEv2 name.
    /// </summary>
    public string SelectedProtocolDisplay =>
        Protocols.FirstOrDefault(p => p.Protocol == SelectedProtocol)?.Name ?? "IKEv2 / EAP";

    public bool IsConnected
    {
        get => _isConnected;
        private set
        {
            // Runs only on a real change. The command is asked to re-evaluate, and each option
            // becomes enabled only if it is available and not connected, so connecting disables
            // both options.
            if (SetProperty(ref _isConnected, value))
            {
                OnPropertyChanged(nameof(LockedMessage));
                _selectProtocolCommand?.ChangeCanExecute();
                foreach (var protocol in Protocols)
                {
                    protocol.IsEnabled = protocol.IsAvailable && !value;
                }
            }
        }
    }

    public string? LockedMessage => _isConnected
        ? "Disconnect from your VPN before changing the protocol."
        : null;

    public string? Email
    {
        get => _email;
        private set => SetProperty(ref _email, value);
    }

    /// <summary>
    /// Created on first access and kept. Until then it is null, so the IsConnected setter's ?. call
    /// is skipped.
    /// </summary>
    private Command<ProtocolOption>? _selectProtocolCommand;
    public Command<ProtocolOption> SelectProtocolCommand =>
        _selectProtocolCommand ??= new Command<ProtocolOption>(
            async option =>
            {
                // Repeats the CanExecute test, so a direct Execute call while connected or with an
                // unavailable option does nothing.
                if (option?.IsAvailable != true || _isConnected) return;
                try
                {
                    // The save happens before the property changes, so a failed save, whose error
                    // is swallowed, leaves the shown protocol unchanged.
                    await _accountService.SaveSelectedProtocolAsync((int)option.Protocol);
                    SelectedProtocol = option.Protocol;
                }
                catch { }
            },
            option => option?.IsAvailable == true && !_isConnected);

    public SettingsViewModel(
        AccountService accountService,
        IVpnConnectService vpnConnectService,
        IVlessService vlessService)
    {
        _accountService = accountService;
        _vpnConnectService = vpnConnectService;
        _vlessService = vlessService;
    }

    public async Task RefreshAsync()
    {
        var storedProtocol = await _accountService.GetSelectedProtocolAsync();
        // The stored int is cast without checking it against the enum, so an unknown value only
        // affects the display fallback.
        SelectedProtocol = (VpnProtocolEnum)storedProtocol;

        var vlessActive = _vlessService.IsRunning;
        // The IKEv2 check is skipped by short-circuit whenever VLESS reports that it is running.
        var ikev2Active = !vlessActive && await _vpnConnectService.IsVpnActiveAsync();
        IsConnected = vlessActive || ikev2Active;

        // The user id key holds the email written by SaveAccountAsync, so this is null after
        // sign-out or a failed secure read.
        Email = await _accountService.GetUserIdAsync();
    }

    public void SignOut()
    {
        // Only storage is cleared. Email, SelectedProtocol and IsConnected keep their values until
        // the next RefreshAsync.
        _accountService.ClearAccount();
    }
}
