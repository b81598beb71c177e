using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>The recorded outcome of one planned operation (or supporting step).</summary>
public sealed record OperationResult(
    SyncOperation Operation,
    OperationOutcome Outcome,
    string? Message,
    long Bytes);
