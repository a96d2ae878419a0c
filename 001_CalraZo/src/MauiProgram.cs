using CalraZo.Pages;
using CalraZo.Platforms.Windows.Services;
using CalraZo.Services;
using CalraZo.ViewModels;
using GhostMode.Core;
using LibXray;

namespace CalraZo;

/// <summary>
/// Builds the MAUI app and its services; the platform head starts it.
/// </summary>
public static class MauiProgram
{
    /// <summary>
    /// The built app's services, for platform code that DI does not reach, such as the WinUI head's
    /// tray icon.
    /// </summary>
    public static IServiceProvider? Services { get; private set; }

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        builder.Services.AddSingleton<AccountService>();
        builder.Services.AddSingleton<ApiClient>();

#if ANDROID || IOS
        builder.Services.AddSingleton<IVlessService, VlessService>();
#else
        builder.Services.AddSingleton<XrayWindowsService>();
        builder.Services.AddSingleton<IVlessService, WindowsVlessService>();
#endif
        builder.Services.AddSingleton<IVpnConnectService, WindowsVpnConnectService>();
#if WINDOWS
        builder.Services.AddSingleton<ITrayIconService, WinUI.WindowsTrayIconService>();
#else
        builder.Services.AddSingleton<ITrayIconService, NullTrayIconService>();
#endif
#if !WINDOWS
        builder.Services.AddSingleton<IElevationService, NullElevationService>();
#endif

        builder.Services.AddTransient<NodesViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();
        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<NodesPage>();
        builder.Services.AddTransient<SettingsPage>();
        builder.Services.AddTransient<MainAppShell>();

        var app = builder.Build();
        Services = app.Services;
        return app;
    }
}
