using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;
using Microsoft.UI.Xaml;
using Microsoft.UI.Dispatching;
using CalraZo.Services;
using GhostMode.Core;
using System;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace CalraZo.WinUI;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : MauiWinUIApplication
{
    /// <summary>
    /// Must be set to true before a window close is meant to quit. Otherwise closing only hides the
    /// window.
    /// </summary>
    public static bool IsExiting;

    /// <summary>
    /// Initializes the singleton application object.  This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        InitializeComponent();
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        base.OnLaunched(args);

        // Let the shared app run any navigation that was waiting for launch.
        if (Microsoft.Maui.Controls.Application.Current is CalraZo.App app)
            app.TriggerNavigationIfNeeded();

        // Init tray icon
        var trayService = MauiProgram.Services?.GetService<ITrayIconService>();
        // Not awaited, so launch does not wait for the tray icon.
        _ = trayService?.InitializeAsync();

        // Hook window close to hide instead of quit
        HookCloseToTray();
    }

    private static void HookCloseToTray()
    {
        // At launch the MAUI window may not exist yet. In that case nothing is hooked.
        if (!(Microsoft.Maui.Controls.Application.Current?.Windows.Count > 0)) return;
        var mauiWindow = Microsoft.Maui.Controls.Application.Current.Windows[0];
        // The native window exists only once the handler is attached.
        if (mauiWindow.Handler?.PlatformView is Microsoft.UI.Xaml.Window nativeWindow)
        {
            // Disable maximize
            if (nativeWindow.AppWindow.Presenter is Microsoft.UI.Windowing.OverlappedPresenter presenter)
            {
                presenter.IsMaximizable = false;
            }

            nativeWindow.AppWindow.Closing += (_, closingArgs) =>
            {
                if (IsExiting) return; // Allow the app to actually quit
                // Cancelling the close and hiding the window keeps the process running in the
                // tray.
                closingArgs.Cancel = true;
                nativeWindow.AppWindow.Hide();
            };
        }
        else
        {
            // Retries every 50 ms until the handler is attached. There is no retry limit.
            mauiWindow.Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(50), HookCloseToTray);
        }
    }
}
