/*
 * Persists finished sync executions to SQLite through Dapper and reads them back. AddAsync writes
 * one ExecutionHistory header row and one ExecutionItems row per operation result inside a single
 * transaction, so a run is either stored whole or rolled back when the transaction is disposed
 * uncommitted. Enums are written as their member names and timestamps as UTC round-trip ("o")
 * strings, and ToModel and GetLastRunsAsync parse them back. Each method opens its own connection
 * from the shared Database and disposes it before returning.
 */
using System.Data.Common;
using Dapper;
using Microsoft.Data.Sqlite;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Persistence;

public sealed class ExecutionHistoryRepository : IExecutionHistoryRepository
{
    private readonly Database _db;
    public ExecutionHistoryRepository(Database db) => _db = db;

    public async Task<long> AddAsync(ExecutionHistory h, IReadOnlyList<OperationResult> results, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var tx = (SqliteTransaction)await conn.BeginTransactionAsync(ct);
        // last_insert_rowid() reports the rowid of the most recent insert on this connection, so
        // it must run in the same batch and connection as the INSERT to return the new execution's
        // Id.
        const string header = """
INSERT INTO ExecutionHistory(ProfileId, ProfileName, SourcePath, TargetPath, Method, StartedAt, FinishedAt, Status,
    FilesCompared, FilesCopied, FilesUpdated, FilesDeleted, FilesSkipped, Conflicts, Errors, Warnings, BytesTransferred, Message, SafetyFolder)
VALUES(@ProfileId, @ProfileName, @SourcePath, @TargetPath, @Method, @StartedAt, @FinishedAt, @Status,
    @FilesCompared, @FilesCopied, @FilesUpdated, @FilesDeleted, @FilesSkipped, @Conflicts, @Errors, @Warnings, @BytesTransferred, @Message, @SafetyFolder);
SELECT last_insert_rowid();
""";
        // Timestamps are converted to UTC before formatting, so every stored value has the same
        // fixed-width "...Z" shape; that makes text ordering on StartedAt match chronological
        // ordering in ListAsync and GetLastRunsAsync.
        var id = await conn.ExecuteScalarAsync<long>(new CommandDefinition(header, new
        {
            h.ProfileId, h.ProfileName, h.SourcePath, h.TargetPath, Method = h.Method.ToString(), StartedAt = h.StartedAt.UtcDateTime.ToString("o"),
            FinishedAt = h.FinishedAt.UtcDateTime.ToString("o"), Status = h.Status.ToString(), h.FilesCompared, h.FilesCopied, h.FilesUpdated, h.FilesDeleted,
            h.FilesSkipped, h.Conflicts, h.Errors, h.Warnings, h.BytesTransferred, h.Message, h.SafetyFolder,
        }, transaction: tx, cancellationToken: ct));

        // With no results, only the header row is written and the run still gets an Id.
        if (results.Count > 0)
        {
            const string insert = "INSERT INTO ExecutionItems(ExecutionId, OperationType, RelativePath, Outcome, Message, Bytes) VALUES(@ExecutionId, @OperationType, @RelativePath, @Outcome, @Message, @Bytes)";
            // The projection is lazy; Dapper enumerates it and executes the INSERT once per
            // element, all inside the same transaction as the header.
            var rows = results.Select(r => new { ExecutionId = id, OperationType = r.Operation.Type.ToString(), RelativePath = r.Operation.RelativePath, Outcome = r.Outcome.ToString(), Message = r.Message, Bytes = r.Bytes });
            await conn.ExecuteAsync(new CommandDefinition(insert, rows, transaction: tx, cancellationToken: ct));
        }
        await tx.CommitAsync(ct);
        // The Id is copied onto the caller's object only after the commit succeeds, so a failed
        // save never leaves it holding a rolled-back row's Id.
        h.Id = id;
        return id;
    }

    /// <summary>
    /// Column names must match Row's property names, because Dapper maps result columns to
    /// properties by name.
    /// </summary>
    private const string Columns = "Id, ProfileId, ProfileName, SourcePath, TargetPath, Method, StartedAt, FinishedAt, Status, FilesCompared, FilesCopied, FilesUpdated, FilesDeleted, FilesSkipped, Conflicts, Errors, Warnings, BytesTransferred, Message, SafetyFolder";

    /// <summary>
    /// Enum.Parse throws if a stored Method or Status name no longer matches a member of the enum,
    /// so renaming enum members breaks reading older rows.
    /// </summary>
    private static ExecutionHistory ToModel(Row r) => new()
    {
        Id = r.Id, ProfileId = r.ProfileId is null ? null : (int?)r.ProfileId,
        ProfileName = r.ProfileName, SourcePath = r.SourcePath, TargetPath = r.TargetPath,
        Method = Enum.Parse<SyncMethod>(r.Method), StartedAt = DateTimeOffset.Parse(r.StartedAt), FinishedAt = DateTimeOffset.Parse(r.FinishedAt),
        Status = Enum.Parse<ExecutionStatus>(r.Status), FilesCompared = r.FilesCompared, FilesCopied = r.FilesCopied, FilesUpdated = r.FilesUpdated,
        FilesDeleted = r.FilesDeleted, FilesSkipped = r.FilesSkipped, Conflicts = r.Conflicts, Errors = r.Errors, Warnings = r.Warnings,
        BytesTransferred = r.BytesTransferred, Message = r.Message, SafetyFolder = r.SafetyFolder,
    };

    public async Task<IReadOnlyList<ExecutionHistory>> ListAsync(int limit, int? profileId = null, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        // Passing a null profileId makes the first condition true for every row, so all profiles
        // are listed; Id DESC breaks ties between runs with identical StartedAt text.
        var sql = $"SELECT {Columns} FROM ExecutionHistory WHERE (@profileId IS NULL OR ProfileId = @profileId) ORDER BY StartedAt DESC, Id DESC LIMIT @limit";
        var rows = await conn.QueryAsync<Row>(new CommandDefinition(sql, new { profileId, limit }, cancellationToken: ct));
        return rows.Select(ToModel).ToList();
    }

    /// <summary>Devuelve los ítems más relevantes (problemas primero: fallidos, advertencias) tal como se guardaron
    /// al terminar la ejecución.</summary>
    public async Task<IReadOnlyList<ExecutionHistoryItem>> GetItemsAsync(long executionId, int limit, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        // The CASE assigns Failed 0, Warning 1, Cancelled 2 and everything else 3, then Id keeps
        // insertion order within each group; for outcomes Success, Failed, Warning with limit 2
        // the result is Failed, then Warning.
        const string sql = """
SELECT ExecutionId, OperationType, RelativePath, Outcome, Message, Bytes FROM ExecutionItems
WHERE ExecutionId = @executionId
ORDER BY CASE Outcome WHEN 'Failed' THEN 0 WHEN 'Warning' THEN 1 WHEN 'Cancelled' THEN 2 ELSE 3 END, Id
LIMIT @limit
""";
        var rows = await conn.QueryAsync<ExecutionHistoryItem>(new CommandDefinition(sql, new { executionId, limit }, cancellationToken: ct));
        return rows.ToList();
    }

    public async Task<IReadOnlyDictionary<int, ProfileLastRun>> GetLastRunsAsync(CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        // The correlated subquery picks, for each profile, the single newest row by StartedAt then
        // Id, so exactly one row per non-null ProfileId survives and ToDictionary sees no
        // duplicate keys.
        const string sql = """
SELECT h.ProfileId, h.StartedAt, h.Status FROM ExecutionHistory h
WHERE h.ProfileId IS NOT NULL
  AND h.Id = (SELECT x.Id FROM ExecutionHistory x WHERE x.ProfileId = h.ProfileId ORDER BY x.StartedAt DESC, x.Id DESC LIMIT 1)
""";
        // SQLite returns integers as 64-bit values, hence ProfileId is read as long and narrowed
        // to int for the dictionary key.
        var rows = await conn.QueryAsync<(long ProfileId, string StartedAt, string Status)>(new CommandDefinition(sql, cancellationToken: ct));
        return rows.ToDictionary(r => (int)r.ProfileId, r => new ProfileLastRun((int)r.ProfileId, DateTimeOffset.Parse(r.StartedAt), Enum.Parse<ExecutionStatus>(r.Status)));
    }

    /// <summary>
    /// Mirrors the stored column types: ProfileId stays nullable because history rows may have no
    /// profile, and dates and enums stay as text until ToModel converts them.
    /// </summary>
    private sealed class Row
    {
        public long Id { get; set; }
        public long? ProfileId { get; set; }
        public string ProfileName { get; set; } = "";
        public string SourcePath { get; set; } = "";
        public string TargetPath { get; set; } = "";
        public string Method { get; set; } = "";
        public string StartedAt { get; set; } = "";
        public string FinishedAt { get; set; } = "";
        public string Status { get; set; } = "";
        public int FilesCompared { get; set; }
        public int FilesCopied { get; set; }
        public int FilesUpdated { get; set; }
        public int FilesDeleted { get; set; }
        public int FilesSkipped { get; set; }
        public int Conflicts { get; set; }
        public int Errors { get; set; }
        public int Warnings { get; set; }
        public long BytesTransferred { get; set; }
        public string? Message { get; set; }
        public string? SafetyFolder { get; set; }
    }
}
