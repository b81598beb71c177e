namespace SyncManager.Core.Enums;

/// <summary>Overall outcome of a sync run.</summary>
public enum ExecutionStatus
{
    /// <summary>
    /// The values are explicit, so ordering by number runs from best to worst down to Failed.
    /// </summary>
    Success = 0,
    SuccessWithWarnings = 1,
    ConflictsUnresolved = 2,
    Failed = 3,
    Cancelled = 4
}
