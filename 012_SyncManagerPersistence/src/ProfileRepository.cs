/*
 * Persists sync profiles in a SQLite Profiles table through Dapper. Name, paths, method, delete
 * strategy and safety folder are kept in columns, and the whole profile is stored again as JSON in
 * OptionsJson. Reads map rows into the private Row class, and ToProfile rebuilds a SyncProfile
 * from the JSON and then overwrites it with the column values. SaveAsync checks the trimmed name
 * for emptiness and for case-insensitive duplicates, then inserts or updates depending on whether
 * Id is 0. On update it clears the profile's FileSyncStates rows when the source or target path
 * changed, and a constraint error during the write is reported as a duplicate name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dapper;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Persistence;

public sealed class ProfileRepository : IProfileRepository
{
    /// <summary>
    /// Enums go to JSON as their names, matching how Method and DeleteStrategy are stored as column
    /// text.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        Converters = { new JsonStringEnumConverter() },
        WriteIndented = false,
    };

    /// <summary>
    /// Dapper fills these properties by column name, so they must keep the names used in the SELECT
    /// lists.
    /// </summary>
    private sealed class Row
    {
        public long Id { get; set; }
        public string Name { get; set; } = "";
        public string SourcePath { get; set; } = "";
        public string TargetPath { get; set; } = "";
        public string Method { get; set; } = "";
        public string DeleteStrategy { get; set; } = "";
        public string? SafetyFolderPath { get; set; }
        public string OptionsJson { get; set; } = "{}";
    }

    /// <summary>
    /// Holds only the two stored paths, read before an update to decide whether sync states must be
    /// cleared.
    /// </summary>
    private sealed class PathsRow
    {
        public string SourcePath { get; set; } = "";
        public string TargetPath { get; set; } = "";
    }

    private readonly Database _db;

    public ProfileRepository(Database db)
    {
        _db = db;
    }

    /// <summary>
    /// Column values are applied after deserialization, so they win over any copy of the same
    /// fields inside OptionsJson. If OptionsJson holds the text null, a default profile is used
    /// before the columns are applied. Enum.Parse throws when a column holds a name that is not in
    /// the enum.
    /// </summary>
    private static SyncProfile ToProfile(Row r)
    {
        var options = JsonSerializer.Deserialize<SyncProfile>(r.OptionsJson, Json) ?? new SyncProfile();
        options.Id = (int)r.Id;
        options.Name = r.Name;
        options.SourcePath = r.SourcePath;
        options.TargetPath = r.TargetPath;
        options.Method = Enum.Parse<SyncMethod>(r.Method);
        options.DeleteStrategy = Enum.Parse<DeleteStrategy>(r.DeleteStrategy);
        options.SafetyFolderPath = r.SafetyFolderPath;
        return options;
    }

    /// <summary>
    /// Sorted case-insensitively, so "alpha" comes before "Beta".
    /// </summary>
    public async Task<IReadOnlyList<SyncProfile>> GetAllAsync(CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        var rows = await conn.QueryAsync<Row>(new CommandDefinition(
            "SELECT Id, Name, SourcePath, TargetPath, Method, DeleteStrategy, SafetyFolderPath, OptionsJson FROM Profiles ORDER BY Name COLLATE NOCASE",
            cancellationToken: ct));
        return rows.Select(ToProfile).ToList();
    }

    public async Task<SyncProfile?> GetAsync(int id, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        var row = await conn.QuerySingleOrDefaultAsync<Row>(new CommandDefinition(
            "SELECT Id, Name, SourcePath, TargetPath, Method, DeleteStrategy, SafetyFolderPath, OptionsJson FROM Profiles WHERE Id = @id",
            new { id },
            cancellationToken: ct));
        // Returns null when no row has that id.
        return row is null ? null : ToProfile(row);
    }

    /// <summary>
    /// Returns true when another profile already has this name, ignoring ASCII case. excludingId
    /// keeps a profile that is being renamed from counting itself, and the default of 0 skips only
    /// a row whose Id is 0.
    /// </summary>
    public async Task<bool> NameExistsAsync(string name, int excludingId = 0, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        var count = await conn.ExecuteScalarAsync<long>(new CommandDefinition(
            "SELECT COUNT(*) FROM Profiles WHERE Name = @name COLLATE NOCASE AND Id <> @excludingId",
            new { name, excludingId },
            cancellationToken: ct));
        return count > 0;
    }

    public async Task<SyncProfile> SaveAsync(SyncProfile profile, CancellationToken ct = default)
    {
        // The name is trimmed before the empty and duplicate checks, so "  " is rejected and "
        // Docs " clashes with "docs".
        var name = profile.Name.Trim();
        if (name.Length == 0)
            throw new ArgumentException("O perfil precisa de um nome.");

        if (await NameExistsAsync(name, profile.Id, ct))
            throw new DuplicateProfileNameException(name);

        // All later changes go to the value returned by Clone, which is also what the method
        // returns.
        var saved = profile.Clone();
        saved.Name = name;
        // One timestamp serves as both CreatedAt and UpdatedAt on insert.
        var now = DateTimeOffset.UtcNow.ToString("o");

        try
        {
            using var conn = await _db.OpenAsync(ct);

            // An Id of 0 marks a profile that is not yet stored.
            if (saved.Id == 0)
            {
                // The INSERT and last_insert_rowid run in one command on one connection, so the id
                // read back is that of the row just inserted.
                var newId = await conn.ExecuteScalarAsync<long>(new CommandDefinition(
                    """
                    INSERT INTO Profiles(Name, SourcePath, TargetPath, Method, DeleteStrategy, SafetyFolderPath, OptionsJson, CreatedAt, UpdatedAt)
                    VALUES(@Name, @SourcePath, @TargetPath, @Method, @DeleteStrategy, @SafetyFolderPath, @OptionsJson, @Now, @Now);
                    SELECT last_insert_rowid();
                    """,
                    new
                    {
                        Id = saved.Id,
                        Name = name,
                        saved.SourcePath,
                        saved.TargetPath,
                        Method = saved.Method.ToString(),
                        DeleteStrategy = saved.DeleteStrategy.ToString(),
                        saved.SafetyFolderPath,
                        OptionsJson = JsonSerializer.Serialize(saved, Json),
                        Now = now,
                    },
                    cancellationToken: ct));
                saved.Id = (int)newId;
            }
            else
            {
                // o índice de progresso é guardado contra o caminho de origem:
                // se ele mudou, os índices antigos já não batem com os arquivos e
                // manter o SyncState seria passar para o usuário que o perfil
                // novo "já sincronizou" o que nunca copiou.
                var pathsRow = await conn.QuerySingleOrDefaultAsync<PathsRow>(new CommandDefinition(
                    "SELECT SourcePath, TargetPath FROM Profiles WHERE Id = @Id",
                    new { Id = saved.Id },
                    cancellationToken: ct));

                // SamePath ignores case, surrounding spaces and trailing separators, so changing
                // "C:\Sync\" to "c:\sync" keeps the states. When the row is missing, the delete is
                // skipped and the UPDATE below finds zero rows.
                if (pathsRow is not null && !(SamePath(pathsRow.SourcePath, saved.SourcePath) && SamePath(pathsRow.TargetPath, saved.TargetPath)))
                    await conn.ExecuteAsync(new CommandDefinition(
                        "DELETE FROM FileSyncStates WHERE ProfileId = @Id",
                        new { saved.Id },
                        cancellationToken: ct));

                var rows = await conn.ExecuteAsync(new CommandDefinition(
                    "UPDATE Profiles SET Name=@Name, SourcePath=@SourcePath, TargetPath=@TargetPath, Method=@Method, " +
                    "DeleteStrategy=@DeleteStrategy, SafetyFolderPath=@SafetyFolderPath, OptionsJson=@OptionsJson, UpdatedAt=@Now WHERE Id=@Id",
                    new
                    {
                        saved.Id,
                        Name = name,
                        saved.SourcePath,
                        saved.TargetPath,
                        Method = saved.Method.ToString(),
                        DeleteStrategy = saved.DeleteStrategy.ToString(),
                        saved.SafetyFolderPath,
                        OptionsJson = JsonSerializer.Serialize(saved, Json),
                        Now = now,
                    },
                    cancellationToken: ct));
                // Zero affected rows means no profile has this Id.
                if (rows == 0)
                    throw new KeyNotFoundException($"Perfil {saved.Id} não existe mais.");
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException ex) when (ex.SqliteErrorCode == 19 /* SQLITE_CONSTRAINT */)
        {
            // passou da checagem prévia: outra instância/processo salvou o mesmo
            // nome entre o NameExistsAsync e o INSERT.
            throw new DuplicateProfileNameException(name);
        }

        return saved;
    }

    /// <summary>
    /// Only trailing slashes and backslashes are stripped, so "C:/Sync" and "C:\Sync" still compare
    /// unequal.
    /// </summary>
    private static bool SamePath(string a, string b) =>
        string.Equals(a.Trim().TrimEnd('\\', '/'), b.Trim().TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Deleting an id that does not exist changes nothing and raises no error.
    /// </summary>
    public async Task DeleteAsync(int id, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        await conn.ExecuteAsync(new CommandDefinition("DELETE FROM Profiles WHERE Id = @id", new { id }, cancellationToken: ct));
    }
}
