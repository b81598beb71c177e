using System;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

/// <summary>Executes a <see cref="SyncPlan"/> against a profile and reports progress.</summary>
public interface ISyncExecutor
{
    /// <summary>
    /// Progress may be null when the caller does not need live updates. The cancellation token is
    /// required here.
    /// </summary>
    Task<ExecutionResult> ExecuteAsync(
        SyncPlan plan,
        SyncProfile profile,
        IProgress<ExecutionProgress>? progress,
        CancellationToken ct);
}
