using CalraZo.ViewModels;
using PRIDALIN.RalteRio.Enums;

namespace CalraZo.Models;

/// <summary>
/// One protocol the settings screen offers. IsEnabled changes while the screen shows it, so it
/// notifies.
/// </summary>
public class ProtocolOption : BaseViewModel
{
    private bool _isEnabled;

    public VpnProtocolEnum Protocol { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public bool IsAvailable { get; init; }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }
}
