namespace SyncManager.Core.Enums;

/// <summary>How a conflicted item is resolved before execution.</summary>
public enum ConflictResolution
{
    /// <summary>
    /// None is 0, so a default SyncOperation starts with no resolution chosen.
    /// </summary>
    None = 0,
    KeepSource = 1,
    KeepTarget = 2,
    KeepBoth = 3,
    Skip = 4
}
