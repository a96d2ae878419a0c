using System.Runtime.InteropServices;
using GhostMode.Core;
using H.NotifyIcon.Core;
using Microsoft.Maui.ApplicationModel;

namespace CalraZo.WinUI;

/// <summary>
/// The notification-area icon that goes with close-to-tray: Open shows the window that closing
/// hid, Exit quits the app.
/// </summary>
public sealed class WindowsTrayIconService : ITrayIconService
{
    /// <summary>
    /// IDI_APPLICATION, the system's default application icon.
    /// </summary>
    private const nint DefaultApplicationIcon = 32512;

    private TrayIconWithContextMenu? _trayIcon;

    [DllImport("user32.dll", EntryPoint = "LoadIconW")]
    private static extern nint LoadIcon(nint instance, nint iconName);

    public Task InitializeAsync()
    {
        _trayIcon = new TrayIconWithContextMenu
        {
            Icon = LoadIcon(0, DefaultApplicationIcon),
            ToolTip = "CalraZo",
            ContextMenu = new PopupMenu
            {
                Items =
                {
                    // Menu clicks arrive on the icon's message thread, so the window work is
                    // handed to the UI thread.
                    new PopupMenuItem("Open", (_, _) => MainThread.BeginInvokeOnMainThread(ShowWindow)),
                    new PopupMenuItem("Exit", (_, _) => MainThread.BeginInvokeOnMainThread(Exit)),
                }
            }
        };
        _trayIcon.Create();
        return Task.CompletedTask;
    }

    private static void ShowWindow()
    {
        if (Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView
            is Microsoft.UI.Xaml.Window window)
        {
            window.AppWindow.Show();
            window.Activate();
        }
    }

    /// <summary>
    /// IsExiting is set first, so the window close that quitting brings is not turned into a hide.
    /// </summary>
    private void Exit()
    {
        App.IsExiting = true;
        Dispose();
        Microsoft.Maui.Controls.Application.Current?.Quit();
    }

    public void Dispose()
    {
        _trayIcon?.Dispose();
        _trayIcon = null;
    }
}
