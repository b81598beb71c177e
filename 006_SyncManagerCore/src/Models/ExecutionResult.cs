/*
 * Immutable summary of one execution run: outcome status, start and finish times, per-operation
 * results and aggregate counters, all set through init or required properties.
 */
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

public sealed class ExecutionResult
{
    /// <summary>
    /// Defaults to an empty array so callers can enumerate without a null check.
    /// </summary>
    public IReadOnlyList<OperationResult> Results { get; init; } = Array.Empty<OperationResult>();

    public required ExecutionStatus Status { get; init; }
    public required DateTimeOffset StartedAt { get; init; }
    public required DateTimeOffset FinishedAt { get; init; }
    public string? Message { get; init; }

    /// <summary>Folder holding displaced originals; null when nothing was displaced.</summary>
    public string? SafetyFolder { get; init; }

    public int FilesCompared { get; init; }
    public int FilesCopied { get; init; }
    public int FilesUpdated { get; init; }
    public int FilesDeleted { get; init; }
    public int FilesSkipped { get; init; }
    public int Conflicts { get; init; }
    public int Errors { get; init; }
    public int Warnings { get; init; }
    public int NotExecuted { get; init; }
    public long BytesTransferred { get; init; }

    /// <summary>
    /// Computed on each read: a finish five seconds after the start gives five seconds.
    /// </summary>
    public TimeSpan Duration => FinishedAt - StartedAt;
}
