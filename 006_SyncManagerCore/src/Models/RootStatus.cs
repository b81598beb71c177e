namespace SyncManager.Core.Models;

/// <summary>
/// Result of accessibility probing for one root (source or target).
/// </summary>
public sealed record RootStatus(bool Exists, bool CanRead, bool CanWrite, string? Error)
{
    /// <summary>True when the root is usable. <paramref name="requireWrite"/> for the target side.</summary>
    public bool IsUsable(bool requireWrite) => Exists && CanRead && (!requireWrite || CanWrite);
}
