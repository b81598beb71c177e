/*
 * Contract for building an FTP checklist from a task and a connection profile.
 */
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public interface IFtpComparisonEngine
{
    Task<IReadOnlyList<FtpChecklistItem>> CompareAsync(FtpSyncTask task, FtpConnectionProfile profile, IProgress<string>? statusProgress = null, CancellationToken ct = default);
}
