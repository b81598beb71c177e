/*
 * Storage contract for the per-profile sync baseline, keyed by relative path. It supports reading,
 * batch upsert, removal by path or by profile, and counting.
 */
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public interface IFileSyncStateRepository
{
    /// <summary>
    /// The keys are relative paths; DirectoryComparer looks baselines up by the same relative path.
    /// </summary>
    Task<IReadOnlyDictionary<string, FileSyncState>> GetAllAsync(int profileId, CancellationToken ct = default);

    Task UpsertManyAsync(IReadOnlyCollection<FileSyncState> states, CancellationToken ct = default);

    Task DeleteManyAsync(int profileId, IReadOnlyCollection<string> relativePaths, CancellationToken ct = default);

    Task DeleteAllAsync(int profileId, CancellationToken ct = default);

    Task<int> CountAsync(int profileId, CancellationToken ct = default);
}
