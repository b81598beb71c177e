using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>One concrete step that an execution run carries out.</summary>
public sealed record SyncOperation(
    SyncOperationType Type,
    string? SourcePath,
    string? TargetPath,
    ComparisonStatus? OriginStatus,
    ConflictResolution Resolution = ConflictResolution.None,
    string? Note = null);
