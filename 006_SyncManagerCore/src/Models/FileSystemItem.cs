namespace SyncManager.Core.Models;

/// <summary>A directory-listing entry.</summary>
public sealed record FileSystemItem(
    string Name,
    string FullPath,
    bool IsDirectory,
    long Size,
    DateTime ModifiedUtc,
    FileAttributes Attributes,
    bool IsReparsePoint);
