/*
 * Storage for FTP execution history entries: callers add entries, list recent ones (up to 50 by
 * default, optionally for one task), fetch one by id, or purge those older than a cutoff.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public interface IFtpHistoryRepository
{
    Task AddAsync(FtpExecutionHistoryEntry entry, CancellationToken ct = default);
    Task<IReadOnlyList<FtpExecutionHistoryEntry>> ListAsync(int limit = 50, Guid? taskId = null, CancellationToken ct = default);
    Task<FtpExecutionHistoryEntry?> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task DeleteOlderThanAsync(DateTime cutoff, CancellationToken ct = default);
}
