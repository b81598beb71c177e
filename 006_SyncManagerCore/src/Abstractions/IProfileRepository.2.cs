using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

/// <summary>Persistence boundary for saved folder-sync profiles.</summary>
public interface IProfileRepository
{
    /// <summary>
    /// Profiles are keyed by int, unlike FTP tasks, which use Guid.
    /// </summary>
    Task<IReadOnlyList<SyncProfile>> GetAllAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns null when no profile has the given id.
    /// </summary>
    Task<SyncProfile?> GetAsync(int id, CancellationToken ct = default);

    /// <summary>Inserts a new profile or updates the existing one. Returns the saved profile.</summary>
    Task<SyncProfile> SaveAsync(SyncProfile profile, CancellationToken ct = default);

    /// <summary>
    /// Deletes the profile record only. Any schedule is handled through IScheduleRepository and
    /// ISchedulerService.
    /// </summary>
    Task DeleteAsync(int id, CancellationToken ct = default);

    /// <summary>
    /// Pass the profile's own id as excludingId so that saving it unchanged does not report a name
    /// clash.
    /// </summary>
    Task<bool> NameExistsAsync(string name, int excludingId, CancellationToken ct = default);
}
