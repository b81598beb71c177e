/*
 * Storage for FTP sync tasks keyed by Guid: callers list all tasks or those of one connection,
 * fetch or delete one by id, save a task and get one back, and check name use apart from one id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public interface IFtpTaskRepository
{
    Task<IReadOnlyList<FtpSyncTask>> GetAllAsync(CancellationToken ct = default);
    Task<FtpSyncTask?> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<IReadOnlyList<FtpSyncTask>> GetByConnectionIdAsync(Guid connectionId, CancellationToken ct = default);
    Task<FtpSyncTask> SaveAsync(FtpSyncTask task, CancellationToken ct = default);
    Task DeleteAsync(Guid id, CancellationToken ct = default);
    Task<bool> NameExistsAsync(string name, Guid excludingId, CancellationToken ct = default);
}
