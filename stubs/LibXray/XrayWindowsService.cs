// Stand-in for the Xray tunnel engine's Windows binding (LibXray), which cannot be had here.
// It checks the config it is given, keeps it in config.json and reports started or stopped;
// it moves no traffic.
using System.Text.Json;

namespace LibXray;

/// <summary>
/// The result of a start: whether the engine runs, and why not when it does not.
/// </summary>
public record XrayStartResult(bool Success, string? Error = null);

/// <summary>
/// Starts and stops the tunnel from an Xray JSON config.
/// </summary>
public class XrayWindowsService
{
    public bool IsRunning { get; private set; }

    /// <summary>
    /// Parses the config, which needs at least one inbound and one outbound, writes it to
    /// config.json in configDir and marks the engine running. assetDir is where the engine would
    /// find its geo data; the stand-in routes nothing, so it needs none.
    /// </summary>
    public async Task<XrayStartResult> StartFromJsonAsync(string configDir, string configJson, string assetDir)
    {
        try
        {
            using var config = JsonDocument.Parse(configJson);
            if (!HasEntries(config.RootElement, "inbounds") || !HasEntries(config.RootElement, "outbounds"))
            {
                return new XrayStartResult(false, "The config needs an inbound and an outbound.");
            }
        }
        catch (JsonException ex)
        {
            return new XrayStartResult(false, ex.Message);
        }

        Directory.CreateDirectory(configDir);
        await File.WriteAllTextAsync(Path.Combine(configDir, "config.json"), configJson);
        IsRunning = true;
        return new XrayStartResult(true);
    }

    public Task StopAsync()
    {
        IsRunning = false;
        return Task.CompletedTask;
    }

    private static bool HasEntries(JsonElement root, string name) =>
        root.ValueKind == JsonValueKind.Object
        && root.TryGetProperty(name, out var list)
        && list.ValueKind == JsonValueKind.Array
        && list.GetArrayLength() > 0;
}
