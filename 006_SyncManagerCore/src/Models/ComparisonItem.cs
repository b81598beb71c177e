using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// A single path examined during comparison. <see cref="RelativePath"/> is the canonical key:
/// the same file in source and target shares it, and it survives across runs.
/// </summary>
public sealed record ComparisonItem(
    string RelativePath,
    string SourcePath,
    string TargetPath,
    bool IsDirectory,
    bool SourceExists,
    bool TargetExists,
    long? SourceSize,
    long? TargetSize,
    DateTime? SourceModified,
    DateTime? TargetModified,
    ComparisonStatus Status,
    string? Message = null,
    // True when a sync-state baseline exists for this path (FolderBetween only).
    bool HasSyncState = false,
    // For FolderBetween: which side changed relative to the baseline. Null when unknown
    // (no baseline) or when that side's file type changed (the verdict is Conflict).
    bool? SourceChanged = null,
    bool? TargetChanged = null);
