/*
 * Describes a planned sync and its risk before it runs. SyncOperation records one action with its
 * direction, stage and size. SyncPlan takes an ordered list of these operations and tallies them
 * by type and destination once, in its constructor. The delete ratio and the need for strong
 * confirmation are derived from those tallies. WithOperations is the way to swap in a different
 * operation list, because it rebuilds the plan and recounts everything.
 */
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// A single action of the sync plan, made auditable before its execution.
/// </summary>
public sealed record SyncOperation(
    SyncOperationType Type,
    ComparisonItem Item,
    string? SourcePath,
    string TargetPath,
    long Bytes,
    string Reason,
    FileSide From = FileSide.Source,
    FileSide To = FileSide.Target,
    int Stage = 0,
    bool RecordsState = false)
{
    public string RelativePath => Item.RelativePath;

    /// <summary>
    /// Conflict and Skip operations stay in the plan for auditing but are not executable, so
    /// WritesSource and WritesTarget are also false for them.
    /// </summary>
    public bool IsExecutable => Type is not SyncOperationType.Conflict and not SyncOperationType.Skip;

    /// <summary>Writes into the source root (two-way backfill).</summary>
    public bool WritesSource => IsExecutable && To == FileSide.Source;

    /// <summary>Writes into the target root.</summary>
    public bool WritesTarget => IsExecutable && To == FileSide.Target;
}

public sealed class SyncPlan
{
    public SyncPlan(
        SyncMethod method,
        string sourceRoot,
        string targetRoot,
        IReadOnlyList<SyncOperation> operations,
        int targetEntryCount,
        double massDeleteThreshold,
        string? blockedReason,
        IReadOnlyList<string> warnings,
        int sourceEntryCount = 0,
        IReadOnlyList<string>? staleStatePaths = null)
    {
        Method = method;
        SourceRoot = sourceRoot;
        TargetRoot = targetRoot;
        Operations = operations;
        BlockedReason = blockedReason;
        Warnings = warnings;
        MassDeleteThreshold = massDeleteThreshold;
        TargetEntryCount = targetEntryCount;
        SourceEntryCount = sourceEntryCount;
        // A null list of stale state paths becomes empty, so callers can enumerate it without a
        // null check.
        StaleStatePaths = staleStatePaths ?? [];

        // The counters have getters only and are filled just here, in one pass over the list.
        // Copies and updates add to TotalBytes; deletes, created directories, conflicts and skips
        // add nothing to it.
        foreach (var op in operations)
        {
            switch (op.Type)
            {
                case SyncOperationType.Copy:
                    CopyCount++;
                    TotalBytes += op.Bytes;
                    break;
                case SyncOperationType.Update:
                    UpdateCount++;
                    TotalBytes += op.Bytes;
                    // For example, an update that copies from the source over an item whose status
                    // is TargetNewer overwrites the newer target copy. For a backfill from the
                    // target, the risky status is SourceNewer instead.
                    if (OverwritesNewer(op)) OverwritesNewerTargetCount++;
                    break;
                case SyncOperationType.Delete:
                case SyncOperationType.DeleteDirectory:
                    DeleteCount++;
                    // Deletes are split by destination, and any To value other than Source counts
                    // toward the target side.
                    if (op.To == FileSide.Source) DeleteAtSourceCount++;
                    else DeleteAtTargetCount++;
                    break;
                case SyncOperationType.CreateDirectory:
                    CreateDirectoryCount++;
                    break;
                case SyncOperationType.Conflict:
                    ConflictCount++;
                    break;
                case SyncOperationType.Skip:
                    // A skip whose item failed comparison counts as an error, so SkipCount and
                    // ErrorCount never overlap.
                    if (op.Item.Status == ComparisonStatus.Error) ErrorCount++;
                    else SkipCount++;
                    break;
            }
        }
    }

    /// <summary>Does an update write a file that is newer on the destination?</summary>
    private static bool OverwritesNewer(SyncOperation op) =>
        op.From == FileSide.Source
            ? op.Item.Status == ComparisonStatus.TargetNewer
            : op.Item.Status == ComparisonStatus.SourceNewer;

    /// <summary>
    /// Id and CreatedAt are set for each new instance, so a plan rebuilt by WithOperations gets a
    /// new Id and timestamp.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();
    public DateTimeOffset CreatedAt { get; } = DateTimeOffset.Now;
    public SyncMethod Method { get; }
    public string SourceRoot { get; }
    public string TargetRoot { get; }
    public IReadOnlyList<SyncOperation> Operations { get; }
    public IReadOnlyList<string> Warnings { get; }
    public string? BlockedReason { get; }
    public bool IsBlocked => BlockedReason is not null;
    public double MassDeleteThreshold { get; }
    public int TargetEntryCount { get; }
    public int SourceEntryCount { get; }
    public IReadOnlyList<string> StaleStatePaths { get; }

    public int CopyCount { get; }
    public int UpdateCount { get; }
    public int DeleteCount { get; }
    /// <summary>Deletes that write into the source root (two-way backfill).</summary>
    public int DeleteAtSourceCount { get; }
    /// <summary>Deletes that write into the target root.</summary>
    public int DeleteAtTargetCount { get; }
    public int CreateDirectoryCount { get; }
    public int SkipCount { get; }
    public int ConflictCount { get; }
    public int ErrorCount { get; }
    public long TotalBytes { get; }

    /// <summary>Updates that overwrite an entry newer on the destination.</summary>
    public int OverwritesNewerTargetCount { get; }

    /// <summary>
    /// Only Copy, Update, Delete, DeleteDirectory and CreateDirectory operations are counted, which
    /// matches IsExecutable.
    /// </summary>
    public int ExecutableCount => CopyCount + UpdateCount + DeleteCount + CreateDirectoryCount;

    public bool HasDestructiveOperations => DeleteCount > 0 || OverwritesNewerTargetCount > 0;

    /// <summary>
    /// The larger of the two sides' delete rates — either side being mass-deleted is
    /// dangerous.
    /// </summary>
    public double DeleteRatio
    {
        get
        {
            // An entry count of zero gives a rate of 0 instead of dividing by zero. Since
            // sourceEntryCount defaults to 0, deletes at the source add nothing unless that count
            // is passed in. For example, 30 of 200 target entries gives 0.15 and 5 of 10 source
            // entries gives 0.5, so the ratio is 0.5.
            var target = TargetEntryCount == 0 ? 0d : (double)DeleteAtTargetCount / TargetEntryCount;
            var source = SourceEntryCount == 0 ? 0d : (double)DeleteAtSourceCount / SourceEntryCount;
            return Math.Max(target, source);
        }
    }

    /// <summary>
    /// The comparison is strict: with a threshold of 0.5, a ratio of exactly 0.5 does not require
    /// strong confirmation.
    /// </summary>
    public bool RequiresStrongConfirmation => DeleteCount > 0 && DeleteRatio > MassDeleteThreshold;

    /// <summary>
    /// The roots, threshold, entry counts, blocked reason, warnings and stale paths carry over
    /// unchanged, while all counters are recomputed from the new list.
    /// </summary>
    public SyncPlan WithOperations(IReadOnlyList<SyncOperation> operations) =>
        new(Method, SourceRoot, TargetRoot, operations, TargetEntryCount,
            MassDeleteThreshold, BlockedReason, Warnings, SourceEntryCount, StaleStatePaths);
}
