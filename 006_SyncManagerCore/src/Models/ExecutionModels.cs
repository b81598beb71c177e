using System;
using System.Collections.Generic;
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>Live progress snapshot published while a sync is executing.</summary>
public sealed record ExecutionProgress(
    string Stage,
    int CurrentIndex,
    int Total,
    long CurrentBytes,
    long TotalBytes,
    string? ActiveItem);

/// <summary>Execution outcome for one plan line.</summary>
public sealed record ExecutionItemResult(
    int Index,
    SyncOperationType Operation,
    string? SourcePath,
    string? TargetPath,
    OperationOutcome Outcome,
    string? Message);

/// <summary>Final summary of one execution run.</summary>
public sealed class ExecutionResult
{
    /// <summary>
    /// Status is set by the executor. A new instance defaults to Success (0) until that happens.
    /// </summary>
    public ExecutionStatus Status { get; set; }
    /// <summary>
    /// These counters tally the per-item outcomes in Items.
    /// </summary>
    public int Succeeded { get; set; }
    public int Skipped { get; set; }
    public int Warnings { get; set; }
    public int Failed { get; set; }
    /// <summary>
    /// Counts only copies and updates, so it can be lower than Succeeded.
    /// </summary>
    public long FilesCopiedOrUpdated { get; set; }
    public long BytesTransferred { get; set; }
    /// <summary>
    /// Wall-clock duration of the run.
    /// </summary>
    public TimeSpan Elapsed { get; set; }
    public List<ExecutionItemResult> Items { get; set; } = new();
}
