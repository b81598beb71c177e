/*
 * Keeps, per profile and relative path, the sizes, modification times and hashes of source and
 * target as of the last successful sync, stored in SQLite through Dapper. GetAllAsync loads a
 * profile's states into a case-insensitive map keyed by relative path, UpsertManyAsync inserts or
 * overwrites entries, and DeleteManyAsync and DeleteAllAsync remove them. Batch writes run inside
 * one transaction each, and every method opens and disposes its own connection from the shared
 * Database.
 */
using System.Data.Common;
using Dapper;
using Microsoft.Data.Sqlite;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;

namespace SyncManager.Persistence;

public sealed class FileSyncStateRepository : IFileSyncStateRepository
{
    private readonly Database _db;
    public FileSyncStateRepository(Database db) => _db = db;

    // last_* queda grabado como ISO 8601 UTC (formato "o"). DateTimeStyles.RoundtripKind evita el desfase local de Parse.
    private static DateTime? Utc(string? s) => s is null ? null : DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);

    public async Task<IReadOnlyDictionary<string, FileSyncState>> GetAllAsync(int profileId, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        const string sql = """
SELECT ProfileId, RelativePath, IsDirectory, LastSourceSize, LastTargetSize, LastSourceModified, LastTargetModified,
       LastSourceHash, LastTargetHash, LastSuccessfulSyncAt
FROM FileSyncStates WHERE ProfileId = @profileId
""";
        var rows = await conn.QueryAsync<Row>(new CommandDefinition(sql, new { profileId }, cancellationToken: ct));
        // Paths are compared ignoring case; if two stored rows differ only in case, the indexer
        // assignment lets the later one silently replace the earlier instead of throwing.
        var dict = new Dictionary<string, FileSyncState>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in rows)
        {
            // IsDirectory is stored as an integer, so any non-zero value is read as true.
            dict[r.RelativePath] = new FileSyncState(
                (int)r.ProfileId, r.RelativePath, r.IsDirectory != 0, r.LastSourceSize, r.LastTargetSize,
                Utc(r.LastSourceModified), Utc(r.LastTargetModified), r.LastSourceHash, r.LastTargetHash,
                DateTimeOffset.Parse(r.LastSuccessfulSyncAt));
        }
        return dict;
    }

    public async Task UpsertManyAsync(IReadOnlyCollection<FileSyncState> states, CancellationToken ct = default)
    {
        // An empty batch returns before opening a connection or transaction.
        if (states.Count == 0) return;
        using var conn = await _db.OpenAsync(ct);
        using var tx = (SqliteTransaction)await conn.BeginTransactionAsync(ct);
        // ON CONFLICT requires a unique constraint on (ProfileId, RelativePath); on a clash, every
        // other column is overwritten with the values from the proposed row (excluded), while the
        // key columns are kept.
        const string sql = """
INSERT INTO FileSyncStates(ProfileId, RelativePath, IsDirectory, LastSourceSize, LastTargetSize, LastSourceModified, LastTargetModified,
                           LastSourceHash, LastTargetHash, LastSuccessfulSyncAt)
VALUES(@ProfileId, @RelativePath, @IsDirectory, @LastSourceSize, @LastTargetSize, @LastSourceModified, @LastTargetModified,
       @LastSourceHash, @LastTargetHash, @LastSuccessfulSyncAt)
ON CONFLICT(ProfileId, RelativePath) DO UPDATE SET IsDirectory=excluded.IsDirectory, LastSourceSize=excluded.LastSourceSize,
    LastTargetSize=excluded.LastTargetSize, LastSourceModified=excluded.LastSourceModified, LastTargetModified=excluded.LastTargetModified,
    LastSourceHash=excluded.LastSourceHash, LastTargetHash=excluded.LastTargetHash, LastSuccessfulSyncAt=excluded.LastSuccessfulSyncAt
""";
        // ToUniversalTime treats an Unspecified-kind DateTime as local time, so callers should
        // pass UTC or Local kinds; the stored "o" string is then read back by Utc with Kind Utc.
        var rows = states.Select(s => new
        {
            s.ProfileId, s.RelativePath, IsDirectory = s.IsDirectory ? 1 : 0, s.LastSourceSize, s.LastTargetSize,
            LastSourceModified = s.LastSourceModified?.ToUniversalTime().ToString("o"),
            LastTargetModified = s.LastTargetModified?.ToUniversalTime().ToString("o"),
            s.LastSourceHash, s.LastTargetHash, LastSuccessfulSyncAt = s.LastSuccessfulSyncAt.UtcDateTime.ToString("o"),
        });
        await conn.ExecuteAsync(new CommandDefinition(sql, rows, transaction: tx, cancellationToken: ct));
        await tx.CommitAsync(ct);
    }

    public async Task DeleteManyAsync(int profileId, IReadOnlyCollection<string> relativePaths, CancellationToken ct = default)
    {
        if (relativePaths.Count == 0) return;
        using var conn = await _db.OpenAsync(ct);
        using var tx = (SqliteTransaction)await conn.BeginTransactionAsync(ct);
        // COLLATE NOCASE makes the path match ignore case, in line with the case-insensitive
        // dictionary GetAllAsync builds; Dapper runs the DELETE once per path within the
        // transaction.
        const string sql = "DELETE FROM FileSyncStates WHERE ProfileId = @profileId AND RelativePath = @path COLLATE NOCASE";
        var rows = relativePaths.Select(p => new { profileId, path = p });
        await conn.ExecuteAsync(new CommandDefinition(sql, rows, transaction: tx, cancellationToken: ct));
        await tx.CommitAsync(ct);
    }

    /// <summary>
    /// A single statement, so no explicit transaction is used.
    /// </summary>
    public async Task DeleteAllAsync(int profileId, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        await conn.ExecuteAsync(new CommandDefinition("DELETE FROM FileSyncStates WHERE ProfileId = @profileId", new { profileId }, cancellationToken: ct));
    }

    public async Task<int> CountAsync(int profileId, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        // COUNT(*) comes back from SQLite as a 64-bit integer and is narrowed to int.
        return (int)await conn.ExecuteScalarAsync<long>(new CommandDefinition("SELECT COUNT(*) FROM FileSyncStates WHERE ProfileId = @profileId", new { profileId }, cancellationToken: ct));
    }

    /// <summary>
    /// Nullable members correspond to columns that may be NULL; LastSuccessfulSyncAt is always
    /// expected and is parsed with DateTimeOffset.Parse, which throws on empty text.
    /// </summary>
    private sealed class Row
    {
        public long ProfileId { get; set; }
        public string RelativePath { get; set; } = "";
        public long IsDirectory { get; set; }
        public long? LastSourceSize { get; set; }
        public long? LastTargetSize { get; set; }
        public string? LastSourceModified { get; set; }
        public string? LastTargetModified { get; set; }
        public string? LastSourceHash { get; set; }
        public string? LastTargetHash { get; set; }
        public string LastSuccessfulSyncAt { get; set; } = "";
    }
}
