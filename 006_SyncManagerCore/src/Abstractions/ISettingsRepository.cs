/*
 * Reads and writes string settings by key; values may be null both when read and written.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SyncManager.Core.Abstractions;

/// <summary>Persistence boundary for key/value application settings.</summary>
public interface ISettingsRepository
{
    Task<string?> GetAsync(string key, CancellationToken ct = default);
    Task SetAsync(string key, string? value, CancellationToken ct = default);
}
