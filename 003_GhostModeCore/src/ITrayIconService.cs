namespace GhostMode.Core;

/// <summary>
/// The app's icon in the system tray; disposing it removes the icon.
/// </summary>
public interface ITrayIconService : IDisposable
{
    Task InitializeAsync();
}
