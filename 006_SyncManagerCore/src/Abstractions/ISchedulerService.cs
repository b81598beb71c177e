using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

/// <summary>Creates / removes scheduled tasks that run a profile.</summary>
public interface ISchedulerService
{
    /// <summary>Writes or updates the scheduled task for the given profile.</summary>
    Task<string> ApplyAsync(SyncProfile profile, ScheduleDefinition schedule, CancellationToken ct = default);

    /// <summary>Deletes the scheduled task for the given profile, if any.</summary>
    Task RemoveAsync(int profileId, CancellationToken ct = default);

    /// <summary>Returns the scheduled task's runtime state.</summary>
    Task<ScheduledTaskInfo> GetInfoAsync(int profileId, CancellationToken ct = default);

    /// <summary>Starts the profile's scheduled task immediately.</summary>
    Task RunNowAsync(int profileId, CancellationToken ct = default);
}
