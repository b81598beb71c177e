/*
 * Storage for schedule definitions by profile id: callers read one (possibly null), read all as an
 * int-keyed dictionary, save and get one back, or delete a profile's schedule.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

/// <summary>Persistence boundary for schedule definitions.</summary>
public interface IScheduleRepository
{
    Task<ScheduleDefinition?> GetByProfileAsync(int profileId, CancellationToken ct = default);
    Task<IReadOnlyDictionary<int, ScheduleDefinition>> GetAllAsync(CancellationToken ct = default);
    Task<ScheduleDefinition> SaveAsync(ScheduleDefinition schedule, CancellationToken ct = default);
    Task DeleteByProfileAsync(int profileId, CancellationToken ct = default);
}
