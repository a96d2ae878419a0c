using GhostMode.Core;

namespace CalraZo.Services;

/// <summary>
/// No-op elevation service registered on non-Windows platforms.
/// Elevation is a Windows-only concern; all other platforms are always "elevated".
/// </summary>
public class NullElevationService : IElevationService
{
    /// <summary>
    /// Always true, so callers never try to relaunch; the relaunch method ignores its argument.
    /// </summary>
    public bool IsElevated => true;
    public void RelaunchElevatedAndExit(string? pendingConnectNodeId) { }
}
