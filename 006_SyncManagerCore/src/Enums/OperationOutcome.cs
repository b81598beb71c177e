namespace SyncManager.Core.Enums;

/// <summary>Per-item outcome recorded in an execution or history entry.</summary>
public enum OperationOutcome
{
    /// <summary>
    /// Succeeded is 0, and the outcomes run from best to worst.
    /// </summary>
    Succeeded = 0,
    Skipped = 1,
    Warning = 2,
    Failed = 3,
    Cancelled = 4
}
