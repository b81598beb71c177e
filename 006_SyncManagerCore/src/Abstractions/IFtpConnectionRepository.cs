using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

/// <summary>
/// Storage contract for FTP connection profiles, keyed by Guid.
/// </summary>
public interface IFtpConnectionRepository
{
    Task<IReadOnlyList<FtpConnectionProfile>> GetAllAsync(CancellationToken ct = default);
    Task<FtpConnectionProfile?> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<FtpConnectionProfile> SaveAsync(FtpConnectionProfile profile, CancellationToken ct = default);
    Task DeleteAsync(Guid id, CancellationToken ct = default);
    /// <summary>
    /// excludingId names a profile to leave out of the name check.
    /// </summary>
    Task<bool> NameExistsAsync(string name, Guid excludingId, CancellationToken ct = default);
}
