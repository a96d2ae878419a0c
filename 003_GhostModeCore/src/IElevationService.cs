namespace GhostMode.Core;

/// <summary>
/// Tells whether the process runs with the rights a platform VPN change needs, and restarts it
/// with them when it does not.
/// </summary>
public interface IElevationService
{
    bool IsElevated { get; }

    /// <summary>
    /// Starts an elevated copy of the app, handing it the node to connect once it runs, and ends
    /// this one.
    /// </summary>
    void RelaunchElevatedAndExit(string? pendingConnectNodeId);
}
