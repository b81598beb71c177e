/*
 * Defines the contracts for managing FTP connection profiles and for reading FTP execution
 * history, plus a history implementation. FtpHistoryService adds no logic of its own: each call is
 * handed straight to IFtpHistoryRepository with the same limit, identifiers and cancellation
 * token. Listing by task and listing recent entries share one repository query and differ only in
 * the task filter passed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;

namespace SyncManager.Application.Ftp;

public interface IFtpConnectionService
{
    Task<IReadOnlyList<FtpConnectionProfile>> GetAllAsync(CancellationToken ct = default);
    Task<FtpConnectionProfile?> GetByIdAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// The password travels separately from the profile object and defaults to null.
    /// </summary>
    Task SaveAsync(FtpConnectionProfile profile, string? password = null, CancellationToken ct = default);
    Task DeleteAsync(Guid id, CancellationToken ct = default);
    Task<string?> GetPasswordAsync(Guid id, CancellationToken ct = default);
}

public interface IFtpHistoryService
{
    Task<IReadOnlyList<FtpExecutionHistoryEntry>> GetRecentAsync(int limit = 50, CancellationToken ct = default);
    Task<IReadOnlyList<FtpExecutionHistoryEntry>> GetByTaskIdAsync(Guid taskId, int limit = 50, CancellationToken ct = default);
    Task<FtpExecutionHistoryEntry?> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task ClearAsync(DateTime cutoff, CancellationToken ct = default);
}

public sealed class FtpHistoryService : IFtpHistoryService
{
    private readonly IFtpHistoryRepository _repository;

    public FtpHistoryService(IFtpHistoryRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<FtpExecutionHistoryEntry>> GetRecentAsync(int limit = 50, CancellationToken ct = default)
    {
        // Passing null as the task filter is the only difference from GetByTaskIdAsync, which
        // passes the task id to the same ListAsync call.
        return await _repository.ListAsync(limit, null, ct);
    }

    public async Task<IReadOnlyList<FtpExecutionHistoryEntry>> GetByTaskIdAsync(Guid taskId, int limit = 50, CancellationToken ct = default)
    {
        return await _repository.ListAsync(limit, taskId, ct);
    }

    public async Task<FtpExecutionHistoryEntry?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        return await _repository.GetByIdAsync(id, ct);
    }

    public async Task ClearAsync(DateTime cutoff, CancellationToken ct = default)
    {
        // Removal is delegated to the repository's DeleteOlderThanAsync with the given cutoff.
        await _repository.DeleteOlderThanAsync(cutoff, ct);
    }
}
