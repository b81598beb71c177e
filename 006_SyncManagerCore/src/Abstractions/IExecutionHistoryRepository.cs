/*
 * Storage contract for sync run history: saving a run with its per-item results, listing past
 * runs, reading a run's items, and mapping profile ids to their last run.
 */
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public interface IExecutionHistoryRepository
{
    /// <summary>
    /// The returned long is the id that GetItemsAsync takes as executionId.
    /// </summary>
    Task<long> AddAsync(ExecutionHistory history, IReadOnlyList<OperationResult> results, CancellationToken ct = default);

    Task<IReadOnlyList<ExecutionHistory>> ListAsync(int limit, int? profileId = null, CancellationToken ct = default);

    Task<IReadOnlyList<ExecutionHistoryItem>> GetItemsAsync(long executionId, int limit, CancellationToken ct = default);

    Task<IReadOnlyDictionary<int, ProfileLastRun>> GetLastRunsAsync(CancellationToken ct = default);
}
