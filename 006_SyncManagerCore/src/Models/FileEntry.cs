namespace SyncManager.Core.Models;

/// <summary>
/// A scanned filesystem entry: a file or a directory.
/// </summary>
public sealed record FileEntry(
    string RelativePath,
    string FullPath,
    bool IsDirectory,
    long Size,
    DateTime ModifiedUtc,
    FileAttributes Attributes);
