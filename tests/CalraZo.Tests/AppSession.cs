using HeadlessHost;
using Microsoft.AspNetCore.Builder;
using VpnApi;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalraZo.Tests;

/// <summary>
/// The app started by the text host on its own data folder, against the API stand-in that runs in
/// this process on a free loopback port.
/// </summary>
public sealed class AppSession
{
    private static readonly Lazy<string> ApiUrl = new(() =>
    {
        var api = VpnApiServer.Build(["--urls", "http://127.0.0.1:0"]);
        api.StartAsync().GetAwaiter().GetResult();
        var url = api.Urls.First() + "/v1/";
        Environment.SetEnvironmentVariable("CALRAZO_API_URL", url);
        return url;
    });

    public string DataDir { get; }
    public HeadlessApp App { get; }
    public string Screen { get; private set; }

    private AppSession(string dataDir)
    {
        _ = ApiUrl.Value;
        DataDir = dataDir;
        App = new HeadlessApp(dataDir);
        Screen = App.Start();
    }

    public static AppSession Start() => new(Directory.CreateTempSubdirectory("calrazo-test").FullName);

    /// <summary>
    /// Starts the app again on the same data folder, as a second launch does.
    /// </summary>
    public AppSession Restart() => new(DataDir);

    public string Run(params string[] commands)
    {
        foreach (var command in commands) Screen = App.Run(command);
        return Screen;
    }

    public string SignIn(string email, string password) =>
        Run($"type EmailEntry {email}", $"type PasswordEntry {password}", "tap SignInButton");

    public T OnUi<T>(Func<T> func) => HeadlessApp.Ui.Invoke(func);
}
