namespace SyncManager.Core.Enums;

/// <summary>How differences between the two sides are reconciled.</summary>
public enum SyncMethod
{
    /// <summary>
    /// Synchronization is 0 and matches the default of SyncProfile.Method.
    /// </summary>
    Synchronization = 0,
    MirrorSourceToTarget = 1,
    ReplicationAugment = 2,
    ReplicationRefresh = 3,
    ReplicationUpdate = 4
}
