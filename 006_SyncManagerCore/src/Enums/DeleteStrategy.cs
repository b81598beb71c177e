namespace SyncManager.Core.Enums;

/// <summary>How items removed from the target are handled.</summary>
public enum DeleteStrategy
{
    /// <summary>
    /// Permanent is 0, but SyncProfile defaults to RecycleBin.
    /// </summary>
    Permanent = 0,
    RecycleBin = 1,
    SafetyFolder = 2
}
