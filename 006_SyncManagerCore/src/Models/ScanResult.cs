/*
 * Records for one directory scan: which entries to include and how to filter and retry, then the
 * scanned entries, the paths that could not be read reliably with their status and message, and
 * how many entries the filter removed.
 */
using SyncManager.Core.Enums;
using SyncManager.Core.Filtering;

namespace SyncManager.Core.Models;

public sealed record ScanOptions(
    bool IncludeSubfolders,
    bool IncludeHidden,
    bool IncludeSystem,
    PathFilter Filter,
    IReadOnlyCollection<string> ExcludedRootFolderNames,
    int TransientRetries = 0,
    int RetryDelayMs = 500);

public sealed record UnreliablePath(string RelativePath, ComparisonStatus Status, string Message);

public sealed record ScanResult(
    string Root,
    IReadOnlyList<FileEntry> Entries,
    IReadOnlyList<UnreliablePath> Unreliable,
    int FilteredCount);
