using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

/// <summary>Turns a comparison result into an execution plan.</summary>
public interface ISyncPlanner
{
    /// <summary>
    /// knownSyncStates defaults to 0 when the caller has no count to pass.
    /// </summary>
    SyncPlan Build(ComparisonResult result, SyncProfile profile, int knownSyncStates = 0);
    /// <summary>
    /// Plans a single comparison item, for example after one conflict has been resolved.
    /// </summary>
    SyncOperation PlanItem(ComparisonItem item, SyncProfile profile);
}
