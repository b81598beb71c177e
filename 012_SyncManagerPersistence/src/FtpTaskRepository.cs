/*
 * Stores and loads FTP sync task records in the SQLite FtpTasks table. Each public method opens
 * its own connection from the shared Database, runs one parameterized command and disposes both
 * when it returns. Every read selects the same 26 columns in a fixed order and hands each row to
 * MapTask, which relies on those column positions. SaveAsync is an upsert keyed on Id that encodes
 * booleans as 0/1, enums as integers, dates as round-trip strings and path lists as JSON arrays,
 * and MapTask reverses each encoding. NameExistsAsync lets callers check for a case-insensitive
 * name clash before saving, and SaveAsync turns a constraint error into
 * DuplicateFtpTaskNameException.
 */
using System.Data;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;
using Enums = SyncManager.Core.Enums;

namespace SyncManager.Persistence;

/// <summary>
/// Repository implementation for managing FTP synchronization tasks with
/// serialization of configuration parameters and name conflict detection.
/// </summary>
public sealed class FtpTaskRepository : IFtpTaskRepository
{
    /// <summary>
    /// Used only to open a fresh connection in each call; no connection is kept between calls.
    /// </summary>
    private readonly Database _db;

    public FtpTaskRepository(Database db)
    {
        _db = db;
    }

    /// <summary>
    /// Returns every task sorted case-insensitively by Name, so "alpha", "Beta" and "gamma" come
    /// back in that order. The column list must match the positions MapTask reads, so any new
    /// column belongs at the end.
    /// </summary>
    public async Task<IReadOnlyList<FtpSyncTask>> GetAllAsync(CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"SELECT Id, Name, Description, ConnectionProfileId, SourceLocalPath, TargetRemotePath,
       Method, IncludedPathsJson, ExclusionPatternsJson, RequireChecklistApproval,
       BackupBeforeOverwrite, ProhibitRemoteDeletions, CreatedAt, LastExecutedAt,
       UseAtomicUpload, WebhookUrl, WebhookType, NotifyOnCompletion, FrameworkPreset,
       EnableMaintenanceMode, MaintenanceFileName,
       ExcludedPathsJson, ComparisonStrategy, TimestampToleranceSeconds, MaxRemoteDeletePercentage,
       RequireExplicitChecklistConfirmation
FROM FtpTasks
ORDER BY Name COLLATE NOCASE ASC;";

        using var reader = await cmd.ExecuteReaderAsync(ct);
        var list = new List<FtpSyncTask>();
        // Each row becomes one task through MapTask; an empty table yields an empty list rather
        // than null.
        while (await reader.ReadAsync(ct))
        {
            list.Add(MapTask(reader));
        }
        return list;
    }

    /// <summary>
    /// Returns null when no row has this Id. The first matching row is mapped and any further rows
    /// are not read.
    /// </summary>
    public async Task<FtpSyncTask?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"SELECT Id, Name, Description, ConnectionProfileId, SourceLocalPath, TargetRemotePath,
       Method, IncludedPathsJson, ExclusionPatternsJson, RequireChecklistApproval,
       BackupBeforeOverwrite, ProhibitRemoteDeletions, CreatedAt, LastExecutedAt,
       UseAtomicUpload, WebhookUrl, WebhookType, NotifyOnCompletion, FrameworkPreset,
       EnableMaintenanceMode, MaintenanceFileName,
       ExcludedPathsJson, ComparisonStrategy, TimestampToleranceSeconds, MaxRemoteDeletePercentage,
       RequireExplicitChecklistConfirmation
FROM FtpTasks
WHERE Id = $id;";
        // Ids are stored as Guid text, so the lookup compares strings, and the stored text must
        // match Guid.ToString() exactly.
        cmd.Parameters.AddWithValue("$id", id.ToString());

        using var reader = await cmd.ExecuteReaderAsync(ct);
        if (await reader.ReadAsync(ct))
        {
            return MapTask(reader);
        }
        return null;
    }

    /// <summary>
    /// Lists the tasks bound to one connection profile, using the same name ordering as
    /// GetAllAsync; a profile with no tasks gives an empty list.
    /// </summary>
    public async Task<IReadOnlyList<FtpSyncTask>> GetByConnectionIdAsync(Guid connectionId, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"SELECT Id, Name, Description, ConnectionProfileId, SourceLocalPath, TargetRemotePath,
       Method, IncludedPathsJson, ExclusionPatternsJson, RequireChecklistApproval,
       BackupBeforeOverwrite, ProhibitRemoteDeletions, CreatedAt, LastExecutedAt,
       UseAtomicUpload, WebhookUrl, WebhookType, NotifyOnCompletion, FrameworkPreset,
       EnableMaintenanceMode, MaintenanceFileName,
       ExcludedPathsJson, ComparisonStrategy, TimestampToleranceSeconds, MaxRemoteDeletePercentage,
       RequireExplicitChecklistConfirmation
FROM FtpTasks
WHERE ConnectionProfileId = $connId
ORDER BY Name COLLATE NOCASE ASC;";
        cmd.Parameters.AddWithValue("$connId", connectionId.ToString());

        using var reader = await cmd.ExecuteReaderAsync(ct);
        var list = new List<FtpSyncTask>();
        while (await reader.ReadAsync(ct))
        {
            list.Add(MapTask(reader));
        }
        return list;
    }

    /// <summary>
    /// Inserts a new row or, when the Id already exists, overwrites it. CreatedAt is not in the
    /// UPDATE SET list, so an update keeps the creation time stored at first insert even if
    /// task.CreatedAt differs. The same task instance is returned unchanged.
    /// </summary>
    public async Task<FtpSyncTask> SaveAsync(FtpSyncTask task, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();

        cmd.CommandText = @"INSERT INTO FtpTasks(
    Id, Name, Description, ConnectionProfileId, SourceLocalPath, TargetRemotePath,
    Method, IncludedPathsJson, ExclusionPatternsJson, RequireChecklistApproval,
    BackupBeforeOverwrite, ProhibitRemoteDeletions, CreatedAt, LastExecutedAt,
    UseAtomicUpload, WebhookUrl, WebhookType, NotifyOnCompletion, FrameworkPreset,
    EnableMaintenanceMode, MaintenanceFileName,
    ExcludedPathsJson, ComparisonStrategy, TimestampToleranceSeconds, MaxRemoteDeletePercentage,
    RequireExplicitChecklistConfirmation)
VALUES(
    $id, $name, $desc, $connId, $sourcePath, $targetPath,
    $method, $included, $exclusions, $checklist,
    $backup, $prohibitDelete, $created, $lastExecuted,
    $atomic, $webhookUrl, $webhookType, $notify, $framework,
    $maintenance, $maintFile,
    $excluded, $strategy, $tolerance, $maxDelete, $explicitConfirm)
ON CONFLICT(Id) DO UPDATE SET
    Name = excluded.Name,
    Description = excluded.Description,
    ConnectionProfileId = excluded.ConnectionProfileId,
    SourceLocalPath = excluded.SourceLocalPath,
    TargetRemotePath = excluded.TargetRemotePath,
    Method = excluded.Method,
    IncludedPathsJson = excluded.IncludedPathsJson,
    ExclusionPatternsJson = excluded.ExclusionPatternsJson,
    RequireChecklistApproval = excluded.RequireChecklistApproval,
    BackupBeforeOverwrite = excluded.BackupBeforeOverwrite,
    ProhibitRemoteDeletions = excluded.ProhibitRemoteDeletions,
    LastExecutedAt = excluded.LastExecutedAt,
    UseAtomicUpload = excluded.UseAtomicUpload,
    WebhookUrl = excluded.WebhookUrl,
    WebhookType = excluded.WebhookType,
    NotifyOnCompletion = excluded.NotifyOnCompletion,
    FrameworkPreset = excluded.FrameworkPreset,
    EnableMaintenanceMode = excluded.EnableMaintenanceMode,
    MaintenanceFileName = excluded.MaintenanceFileName,
    ExcludedPathsJson = excluded.ExcludedPathsJson,
    ComparisonStrategy = excluded.ComparisonStrategy,
    TimestampToleranceSeconds = excluded.TimestampToleranceSeconds,
    MaxRemoteDeletePercentage = excluded.MaxRemoteDeletePercentage,
    RequireExplicitChecklistConfirmation = excluded.RequireExplicitChecklistConfirmation;";

        cmd.Parameters.AddWithValue("$id", task.Id.ToString());
        cmd.Parameters.AddWithValue("$name", task.Name);
        cmd.Parameters.AddWithValue("$desc", task.Description);
        cmd.Parameters.AddWithValue("$connId", task.ConnectionProfileId.ToString());
        cmd.Parameters.AddWithValue("$sourcePath", task.SourceLocalPath);
        cmd.Parameters.AddWithValue("$targetPath", task.TargetRemotePath);
        // Enums are stored as their integer values, so the meaning of stored rows depends on the
        // enum members keeping their numbers.
        cmd.Parameters.AddWithValue("$method", (int)task.Method);
        // Path lists are stored as JSON arrays, e.g. ["css","img/logo.png"], and MapTask
        // deserializes them back to List<string>.
        cmd.Parameters.AddWithValue("$included", JsonSerializer.Serialize(task.IncludedRelativePaths));
        cmd.Parameters.AddWithValue("$exclusions", JsonSerializer.Serialize(task.ExclusionPatterns));
        // Booleans are written as 1 or 0; MapTask treats only 1 as true.
        cmd.Parameters.AddWithValue("$checklist", task.RequireChecklistApproval ? 1 : 0);
        cmd.Parameters.AddWithValue("$backup", task.BackupBeforeOverwrite ? 1 : 0);
        cmd.Parameters.AddWithValue("$prohibitDelete", task.ProhibitRemoteDeletions ? 1 : 0);
        // The "O" round-trip format keeps full precision and the DateTime kind marker, which
        // DateTime.Parse in MapTask reads back.
        cmd.Parameters.AddWithValue("$created", task.CreatedAt.ToString("O"));
        // A task that has never run stores SQL NULL here, which MapTask turns back into a null
        // LastExecutedAt.
        cmd.Parameters.AddWithValue("$lastExecuted", task.LastExecutedAt.HasValue ? task.LastExecutedAt.Value.ToString("O") : DBNull.Value);
        cmd.Parameters.AddWithValue("$atomic", task.UseAtomicUpload ? 1 : 0);
        // A null webhook URL or maintenance file name is stored as SQL NULL. On read, MapTask
        // turns a NULL URL into null and a NULL file name into ".maintenance".
        cmd.Parameters.AddWithValue("$webhookUrl", task.WebhookUrl ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("$webhookType", (int)task.WebhookType);
        cmd.Parameters.AddWithValue("$notify", task.NotifyOnCompletion ? 1 : 0);
        cmd.Parameters.AddWithValue("$framework", (int)task.FrameworkPreset);
        cmd.Parameters.AddWithValue("$maintenance", task.EnableMaintenanceMode ? 1 : 0);
        cmd.Parameters.AddWithValue("$maintFile", task.MaintenanceFileName ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("$excluded", JsonSerializer.Serialize(task.ExcludedRelativePaths));
        cmd.Parameters.AddWithValue("$strategy", (int)task.ComparisonStrategy);
        // Tolerance and delete percentage are stored as given. MapTask reads the percentage with
        // GetDouble, so a value such as 0.2 round-trips.
        cmd.Parameters.AddWithValue("$tolerance", task.TimestampToleranceSeconds);
        cmd.Parameters.AddWithValue("$maxDelete", task.MaxRemoteDeletePercentage);
        cmd.Parameters.AddWithValue("$explicitConfirm", task.RequireExplicitChecklistConfirmation ? 1 : 0);

        try
        {
            await cmd.ExecuteNonQueryAsync(ct);
            return task;
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == 19) // SQLite Constraint violation (Unique constraint failure)
        {
            // Any error with SQLite result code 19 (a constraint failure) is reported as a name
            // clash for task.Name, whichever constraint raised it.
            throw new DuplicateFtpTaskNameException(task.Name);
        }
    }

    /// <summary>
    /// Deleting an Id that is not in the table affects no rows and raises no error.
    /// </summary>
    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "DELETE FROM FtpTasks WHERE Id = $id;";
        cmd.Parameters.AddWithValue("$id", id.ToString());
        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// excludingId keeps a task from matching its own row while it is being renamed; a new task's
    /// unsaved Id excludes nothing. COLLATE NOCASE folds only ASCII letters, so "Deploy" matches
    /// "deploy" but accented letters are compared exactly.
    /// </summary>
    public async Task<bool> NameExistsAsync(string name, Guid excludingId, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(1) FROM FtpTasks WHERE Name = $name COLLATE NOCASE AND Id <> $id;";
        cmd.Parameters.AddWithValue("$name", name);
        cmd.Parameters.AddWithValue("$id", excludingId.ToString());

        // COUNT comes back from SQLite as a 64-bit integer; any count above zero means the name is
        // taken.
        var count = Convert.ToInt64(await cmd.ExecuteScalarAsync(ct));
        return count > 0;
    }

    /// <summary>
    /// Reads columns by position, in the order of the SELECT lists above; the JSON lists are
    /// fetched first and deserialized in the initializer.
    /// </summary>
    private static FtpSyncTask MapTask(SqliteDataReader r)
    {
        var includedJson = r.GetString(7);
        var exclusionJson = r.GetString(8);

        // Columns 0 to 13 are read directly, and only column 13 may be NULL. Columns 14 to 25 are
        // each guarded by FieldCount and IsDBNull, so a shorter result or a NULL value falls back
        // to a default. Those defaults are atomic upload true, webhook type GenericJson,
        // maintenance file ".maintenance", strategy SizeAndTimestamp, tolerance 2 seconds, max
        // delete 0.2 and explicit confirmation true, while NotifyOnCompletion and
        // EnableMaintenanceMode default to false. For example, a NULL in column 24 yields
        // MaxRemoteDeletePercentage 0.2. A JSON value of null deserializes to null and is replaced
        // by an empty list.
        var task = new FtpSyncTask
        {
            Id = Guid.Parse(r.GetString(0)),
            Name = r.GetString(1),
            Description = r.GetString(2),
            ConnectionProfileId = Guid.Parse(r.GetString(3)),
            SourceLocalPath = r.GetString(4),
            TargetRemotePath = r.GetString(5),
            Method = (Enums.FtpSyncMethod)r.GetInt32(6),
            IncludedRelativePaths = JsonSerializer.Deserialize<List<string>>(includedJson) ?? new(),
            ExclusionPatterns = JsonSerializer.Deserialize<List<string>>(exclusionJson) ?? new(),
            RequireChecklistApproval = r.GetInt32(9) == 1,
            BackupBeforeOverwrite = r.GetInt32(10) == 1,
            ProhibitRemoteDeletions = r.GetInt32(11) == 1,
            CreatedAt = DateTime.Parse(r.GetString(12)),
            LastExecutedAt = r.IsDBNull(13) ? null : DateTime.Parse(r.GetString(13)),
            UseAtomicUpload = r.FieldCount > 14 && !r.IsDBNull(14) ? r.GetInt32(14) == 1 : true,
            WebhookUrl = r.FieldCount > 15 && !r.IsDBNull(15) ? r.GetString(15) : null,
            WebhookType = r.FieldCount > 16 && !r.IsDBNull(16) ? (Enums.FtpWebhookType)r.GetInt32(16) : Enums.FtpWebhookType.GenericJson,
            NotifyOnCompletion = r.FieldCount > 17 && !r.IsDBNull(17) && r.GetInt32(17) == 1,
            FrameworkPreset = r.FieldCount > 18 && !r.IsDBNull(18) ? (Enums.WebFrameworkPreset)r.GetInt32(18) : Enums.WebFrameworkPreset.None,
            EnableMaintenanceMode = r.FieldCount > 19 && !r.IsDBNull(19) && r.GetInt32(19) == 1,
            MaintenanceFileName = r.FieldCount > 20 && !r.IsDBNull(20) ? r.GetString(20) : ".maintenance",
            ExcludedRelativePaths = r.FieldCount > 21 && !r.IsDBNull(21) ? JsonSerializer.Deserialize<List<string>>(r.GetString(21)) ?? new() : new(),
            ComparisonStrategy = r.FieldCount > 22 && !r.IsDBNull(22) ? (Enums.FtpComparisonStrategy)r.GetInt32(22) : Enums.FtpComparisonStrategy.SizeAndTimestamp,
            TimestampToleranceSeconds = r.FieldCount > 23 && !r.IsDBNull(23) ? r.GetInt32(23) : 2,
            MaxRemoteDeletePercentage = r.FieldCount > 24 && !r.IsDBNull(24) ? r.GetDouble(24) : 0.2,
            RequireExplicitChecklistConfirmation = r.FieldCount > 25 && !r.IsDBNull(25) ? r.GetInt32(25) == 1 : true
        };

        return task;
    }
}
