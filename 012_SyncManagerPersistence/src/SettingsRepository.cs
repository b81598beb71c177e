/*
 * Reads and writes string values by key in the Settings table, opening a fresh connection for each
 * call.
 */
using Dapper;
using SyncManager.Core.Abstractions;

namespace SyncManager.Persistence;

public sealed class SettingsRepository : ISettingsRepository
{
    private readonly Database _db;

    public SettingsRepository(Database db) => _db = db;

    public async Task<string?> GetAsync(string key, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        // Returns null when the key is absent, because ExecuteScalar gives no value for an empty
        // result.
        return await conn.ExecuteScalarAsync<string?>(
            new CommandDefinition("SELECT Value FROM Settings WHERE Key = @key", new { key }, cancellationToken: ct));
    }

    public async Task SetAsync(string key, string? value, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        // Upserts on Key, so setting an existing key overwrites its value, and a null value is
        // stored as NULL instead of deleting the row.
        await conn.ExecuteAsync(new CommandDefinition(
            "INSERT INTO Settings(Key, Value) VALUES(@key, @value) ON CONFLICT(Key) DO UPDATE SET Value = excluded.Value",
            new { key, value }, cancellationToken: ct));
    }
}
