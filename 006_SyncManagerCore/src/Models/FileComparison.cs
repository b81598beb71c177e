using System;
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>Metadata of a file taken from either side of a comparison.</summary>
public sealed record FileSnapshot(
    string FullPath,
    long Size,
    DateTime LastModifiedUtc,
    bool Hidden,
    bool System,
    bool ReadOnly);

/// <summary>Comparison record for one relative path that exists on at least one side.</summary>
public sealed record ComparisonItem(
    string RelativePath,
    FileSnapshot? Source,
    FileSnapshot? Target,
    ComparisonStatus Status,
    string? ConflictReason);
