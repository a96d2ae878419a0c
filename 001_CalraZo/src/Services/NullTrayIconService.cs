/*
 * Tray icon service whose setup completes at once and whose disposal does nothing.
 */
using GhostMode.Core;

namespace CalraZo.Services;

public sealed class NullTrayIconService : ITrayIconService
{
    public Task InitializeAsync() => Task.CompletedTask;
    public void Dispose() { }
}
