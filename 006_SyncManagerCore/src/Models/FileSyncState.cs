namespace SyncManager.Core.Models;

/// <summary>
/// Sync state for one file/folder: the fingerprint observed after its last
/// successful transfer, used to attribute later changes to a side.
/// </summary>
public sealed record FileSyncState(
    int ProfileId,
    string RelativePath,
    bool IsDirectory,
    long? LastSourceSize,
    long? LastTargetSize,
    DateTime? LastSourceModified,
    DateTime? LastTargetModified,
    string? LastSourceHash,
    string? LastTargetHash,
    DateTimeOffset LastSuccessfulSyncAt);
