// Stand-in for the platform services that MAUI's plain net10.0 build lacks: Preferences and
// SecureStorage kept in files of a data folder, the app data folder, a launcher and a clipboard
// that print what they are asked to do.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;

namespace HeadlessHost;

/// <summary>
/// A string map saved to one JSON file after every change, so a second start finds it.
/// </summary>
public class FileStore(string path)
{
    private readonly Dictionary<string, string> _values = File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? []
        : [];

    public string? Get(string key) { lock (_values) return _values.GetValueOrDefault(key); }

    public void Set(string key, string? value)
    {
        lock (_values)
        {
            if (value is null) _values.Remove(key); else _values[key] = value;
            File.WriteAllText(path, JsonSerializer.Serialize(_values));
        }
    }

    public bool Remove(string key) { var had = Get(key) is not null; Set(key, null); return had; }

    public void Clear() { lock (_values) { _values.Clear(); File.WriteAllText(path, "{}"); } }
}

public class FilePreferences(FileStore store) : IPreferences
{
    public bool ContainsKey(string key, string? sharedName = null) => store.Get(key) is not null;
    public void Remove(string key, string? sharedName = null) => store.Remove(key);
    public void Clear(string? sharedName = null) => store.Clear();

    public void Set<T>(string key, T value, string? sharedName = null) =>
        store.Set(key, Convert.ToString(value, CultureInfo.InvariantCulture));

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        store.Get(key) is { } raw ? (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
}

public class FileSecureStorage(FileStore store) : ISecureStorage
{
    public Task<string?> GetAsync(string key) => Task.FromResult(store.Get(key));
    public Task SetAsync(string key, string value) { store.Set(key, value); return Task.CompletedTask; }
    public bool Remove(string key) => store.Remove(key);
    public void RemoveAll() => store.Clear();
}

public class HostFileSystem(string dataDir) : IFileSystem
{
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataDir, "cache")).FullName;
    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(dataDir, "app")).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>
/// Prints the address it is asked to open; the last one is kept for the tests.
/// </summary>
public class ConsoleLauncher : ILauncher
{
    public Uri? LastOpened { get; private set; }
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { LastOpened = uri; Console.WriteLine($"[launcher] open {uri}"); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) => OpenAsync(new Uri(request.File!.FullPath));
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

/// <summary>
/// Keeps the copied text and prints it.
/// </summary>
public class ConsoleClipboard : IClipboard
{
    private string? _text;
    public event EventHandler<EventArgs>? ClipboardContentChanged;
    public bool HasText => !string.IsNullOrEmpty(_text);
    public Task<string?> GetTextAsync() => Task.FromResult(_text);

    public Task SetTextAsync(string? text)
    {
        _text = text;
        Console.WriteLine($"[clipboard] {text}");
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
}

public static class PlatformServices
{
    /// <summary>
    /// MAUI sets its platform services only through internal members, so they are set by
    /// reflection, with the stand-ins keeping their files in dataDir.
    /// </summary>
    public static void Install(string dataDir, ILauncher launcher, IClipboard clipboard)
    {
        Directory.CreateDirectory(dataDir);
        SetInternal(typeof(Preferences), "SetDefault", new FilePreferences(new FileStore(Path.Combine(dataDir, "preferences.json"))));
        SetInternal(typeof(SecureStorage), "SetDefault", new FileSecureStorage(new FileStore(Path.Combine(dataDir, "secure-storage.json"))));
        SetInternal(typeof(FileSystem), "SetCurrent", new HostFileSystem(dataDir));
        SetInternal(typeof(Launcher), "SetDefault", launcher);
        SetInternal(typeof(Clipboard), "SetDefault", clipboard);
    }

    internal static void SetInternal(Type type, string method, params object?[] args) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, args);
}
