/*
 * Stores and reads FTP execution history rows in a SQLite table, one row per run, with the list of
 * affected files kept as a JSON text column. Each public method opens its own connection from the
 * shared Database, runs one parameterized command, and disposes both before it returns. Writes
 * turn ids into strings, timestamps into round-trip text and durations into whole milliseconds.
 * The three read paths select the same thirteen columns in the same order and pass each row to
 * MapHistory, which reverses those conversions.
 */
using System.Text.Json;
using Dapper;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Persistence;

public sealed class FtpHistoryRepository : IFtpHistoryRepository
{
    /// <summary>
    /// Connection source shared by every method; no connection is held between calls.
    /// </summary>
    private readonly Database _db;

    public FtpHistoryRepository(Database db)
    {
        _db = db;
    }

    public async Task AddAsync(FtpExecutionHistoryEntry entry, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = """
            INSERT INTO FtpHistory(
                Id, TaskId, TaskName, ConnectionName, ExecutedAt, Status,
                TotalFiles, ProcessedFiles, FailedFiles, TotalBytesTransferred,
                DurationMs, ErrorMessage, FilesAffectedJson)
            VALUES(
                $id, $taskId, $taskName, $connName, $executedAt, $status,
                $totalFiles, $processedFiles, $failedFiles, $totalBytes,
                $duration, $errorMessage, $filesAffected);
            """;

        // Guids are stored in their default string form, and the lookups bind the same form, so
        // the text comparisons match.
        cmd.Parameters.AddWithValue("$id", entry.Id.ToString());
        cmd.Parameters.AddWithValue("$taskId", entry.TaskId.ToString());
        cmd.Parameters.AddWithValue("$taskName", entry.TaskName);
        cmd.Parameters.AddWithValue("$connName", entry.ConnectionName);
        // The "O" format keeps full precision and any offset. ExecutedAt is compared as text in
        // ORDER BY and in DeleteOlderThanAsync, so chronological order holds only while every
        // stored value uses this same format and offset.
        cmd.Parameters.AddWithValue("$executedAt", entry.ExecutedAt.ToString("O"));
        cmd.Parameters.AddWithValue("$status", (int)entry.Status);
        cmd.Parameters.AddWithValue("$totalFiles", entry.TotalFiles);
        cmd.Parameters.AddWithValue("$processedFiles", entry.ProcessedFiles);
        cmd.Parameters.AddWithValue("$failedFiles", entry.FailedFiles);
        cmd.Parameters.AddWithValue("$totalBytes", entry.TotalBytesTransferred);
        // The cast drops the fraction, so a run of 1234.9 ms is stored as 1234.
        cmd.Parameters.AddWithValue("$duration", (long)entry.Duration.TotalMilliseconds);
        // A null message becomes SQL NULL, which MapHistory checks with IsDBNull.
        cmd.Parameters.AddWithValue("$errorMessage", (object?)entry.ErrorMessage ?? DBNull.Value);
        
        // A null FilesAffected serializes to the text null, which MapHistory reads back as an
        // empty list.
        var filesJson = JsonSerializer.Serialize(entry.FilesAffected);
        cmd.Parameters.AddWithValue("$filesAffected", filesJson);

        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// Returns the newest runs first, at most limit of them, and only one task's runs when taskId
    /// is given. A limit of 0 yields an empty list, and in SQLite a negative limit removes the cap.
    /// </summary>
    public async Task<IReadOnlyList<FtpExecutionHistoryEntry>> ListAsync(int limit = 50, Guid? taskId = null, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        
        if (taskId.HasValue)
        {
            cmd.CommandText = """
                SELECT Id, TaskId, TaskName, ConnectionName, ExecutedAt, Status,
                       TotalFiles, ProcessedFiles, FailedFiles, TotalBytesTransferred,
                       DurationMs, ErrorMessage, FilesAffectedJson
                FROM FtpHistory
                WHERE TaskId = $taskId
                ORDER BY ExecutedAt DESC
                LIMIT $limit;
                """;
            cmd.Parameters.AddWithValue("$taskId", taskId.Value.ToString());
        }
        else
        {
            cmd.CommandText = """
                SELECT Id, TaskId, TaskName, ConnectionName, ExecutedAt, Status,
                       TotalFiles, ProcessedFiles, FailedFiles, TotalBytesTransferred,
                       DurationMs, ErrorMessage, FilesAffectedJson
                FROM FtpHistory
                ORDER BY ExecutedAt DESC
                LIMIT $limit;
                """;
        }

        cmd.Parameters.AddWithValue("$limit", limit);

        using var reader = await cmd.ExecuteReaderAsync(ct);
        var list = new List<FtpExecutionHistoryEntry>();
        while (await reader.ReadAsync(ct))
        {
            list.Add(MapHistory(reader));
        }

        return list;
    }

    /// <summary>
    /// Returns the run with that id, or null when no row matches.
    /// </summary>
    public async Task<FtpExecutionHistoryEntry?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = """
            SELECT Id, TaskId, TaskName, ConnectionName, ExecutedAt, Status,
                   TotalFiles, ProcessedFiles, FailedFiles, TotalBytesTransferred,
                   DurationMs, ErrorMessage, FilesAffectedJson
            FROM FtpHistory
            WHERE Id = $id;
            """;
        cmd.Parameters.AddWithValue("$id", id.ToString());

        using var reader = await cmd.ExecuteReaderAsync(ct);
        if (await reader.ReadAsync(ct))
        {
            return MapHistory(reader);
        }
        return null;
    }

    /// <summary>
    /// Removes every run whose stored timestamp text sorts before the cutoff formatted the same
    /// way; when nothing matches, nothing changes.
    /// </summary>
    public async Task DeleteOlderThanAsync(DateTime cutoff, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "DELETE FROM FtpHistory WHERE ExecutedAt < $cutoff;";
        cmd.Parameters.AddWithValue("$cutoff", cutoff.ToString("O"));
        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// Reads columns by position, so it depends on the shared SELECT order: column 11 is
    /// ErrorMessage, column 12 is FilesAffectedJson, and so on.
    /// </summary>
    private static FtpExecutionHistoryEntry MapHistory(Microsoft.Data.Sqlite.SqliteDataReader r)
    {
        // GetString throws on SQL NULL, so this column must hold text, which AddAsync always
        // writes.
        var filesJson = r.GetString(12);

        // Status round-trips through its integer value, so renumbering FtpExecutionStatus members
        // would change how stored rows read back.
        return new FtpExecutionHistoryEntry
        {
            Id = Guid.Parse(r.GetString(0)),
            TaskId = Guid.Parse(r.GetString(1)),
            TaskName = r.GetString(2),
            ConnectionName = r.GetString(3),
            ExecutedAt = DateTime.Parse(r.GetString(4)),
            Status = (FtpExecutionStatus)r.GetInt32(5),
            TotalFiles = r.GetInt32(6),
            ProcessedFiles = r.GetInt32(7),
            FailedFiles = r.GetInt32(8),
            TotalBytesTransferred = r.GetInt64(9),
            Duration = TimeSpan.FromMilliseconds(r.GetInt64(10)),
            ErrorMessage = r.IsDBNull(11) ? null : r.GetString(11),
            FilesAffected = JsonSerializer.Deserialize<List<FtpExecutionFileRecord>>(filesJson) ?? new List<FtpExecutionFileRecord>()
        };
    }
}
