namespace SyncManager.Core.Enums;

/// <summary>The intended operation for one line in a sync plan.</summary>
public enum SyncOperationType
{
    /// <summary>
    /// A plan line that creates a directory should come before the copies into it.
    /// </summary>
    CreateDirectory = 0,
    Copy = 1,
    Update = 2,
    Delete = 3,
    DeleteDirectory = 4,
    Skip = 5,
    Conflict = 6
}
