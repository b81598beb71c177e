/*
 * Keeps a local SQLite database and its schema up to date. All connections share one pooled
 * connection string, and each connection is opened with foreign keys enforced and a busy timeout.
 * MigrateAsync creates the parent folder, switches the journal to WAL and makes sure a
 * SchemaVersion table exists. It then reads the highest recorded version and applies every newer
 * entry of the static Migrations array in ascending order, one transaction per entry.
 * GetSchemaVersionAsync reads that same maximum, and LatestVersion reads the last array entry.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SyncManager.Persistence;

/// <summary>
/// Conexões SQLite e migração de esquema.
/// </summary>
public sealed class Database
{
    /// <summary>
    /// Built once in the constructor, so every connection from this instance uses the same string
    /// and therefore the same SQLite pool.
    /// </summary>
    private readonly string _connectionString;

    public Database(string databasePath)
    {
        DatabasePath = databasePath;
        // With pooling on, disposing a connection returns it to the pool instead of closing the
        // file, which is why ReleaseFileLocks exists.
        _connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = databasePath,
            Pooling = true,
        }.ToString();
    }

    /// <summary>
    /// Resolves to the user's local application data folder plus SyncManager; the folder is not
    /// created here, only by MigrateAsync.
    /// </summary>
    public static string DefaultPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SyncManager", "syncmanager.db");

    public string DatabasePath { get; }
    /// <summary>
    /// Takes the last array element rather than the maximum, so the array must stay sorted with the
    /// newest entry last; with entries 1 to 6 this gives 6.
    /// </summary>
    public static int LatestVersion => Migrations[^1].Version;

    /// <summary>
    /// The caller owns the returned connection and must dispose it.
    /// </summary>
    public async Task<SqliteConnection> OpenAsync(CancellationToken ct = default)
    {
        var conn = new SqliteConnection(_connectionString);
        await conn.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "PRAGMA foreign_keys = ON; PRAGMA busy_timeout = 5000;";
        await cmd.ExecuteNonQueryAsync(ct);
        return conn;
    }

    /// <summary>Aplica migrations pendentes (Persistência da Instalação/Atualização).</summary>
    public async Task MigrateAsync(CancellationToken ct = default)
    {
        // For a bare file name GetDirectoryName yields an empty string, so no folder is created
        // and the file lands in the current directory.
        var dir = Path.GetDirectoryName(DatabasePath);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        using var conn = await OpenAsync(ct);

        // WAL mode is stored in the database file itself, so setting it here also covers later
        // connections; it runs outside any transaction.
        await Exec(conn, null, "PRAGMA journal_mode = WAL;", ct);
        // IF NOT EXISTS lets MigrateAsync run on every start without failing once the table
        // exists.
        await Exec(conn, null,
            "CREATE TABLE IF NOT EXISTS SchemaVersion(Version INTEGER PRIMARY KEY, Name TEXT NOT NULL, AppliedAt TEXT NOT NULL);", ct);

        long current;
        using (var verCmd = conn.CreateCommand())
        {
            // COALESCE turns an empty table into 0, so on a new database every migration counts as
            // pending. SQLite returns integers as Int64, hence the cast to long.
            verCmd.CommandText = "SELECT COALESCE(MAX(Version), 0) FROM SchemaVersion;";
            var v = await verCmd.ExecuteScalarAsync(ct);
            current = (long)(v ?? 0L);
        }

        // Example: if current is 3, entries 4, 5 and 6 run in that order. If one throws, its
        // transaction is disposed uncommitted and rolls back both its schema change and its
        // version row. Earlier entries stay committed, and the next run resumes at the failed
        // entry.
        foreach (var (version, name, sql) in Migrations.Where(m => m.Version > current).OrderBy(m => m.Version))
        {
            // BeginTransactionAsync returns a DbTransaction, hence the casts to SqliteTransaction
            // for the command's Transaction property.
            using var tx = await conn.BeginTransactionAsync(ct);
            // The whole multi-statement script runs as one command, and Microsoft.Data.Sqlite
            // executes each statement in the text in turn.
            await Exec(conn, (SqliteTransaction)tx, sql, ct);
            using var insert = conn.CreateCommand();
            // Microsoft.Data.Sqlite rejects commands without the active transaction set. Enlisting
            // here also makes the version row commit or roll back together with the schema change.
            insert.Transaction = (SqliteTransaction)tx;
            insert.CommandText = "INSERT INTO SchemaVersion(Version, Name, AppliedAt) VALUES($v, $n, $t);";
            insert.Parameters.AddWithValue("$v", version);
            insert.Parameters.AddWithValue("$n", name);
            // The round-trip "o" format keeps the UTC offset, and the resulting strings sort
            // chronologically as text.
            insert.Parameters.AddWithValue("$t", DateTimeOffset.UtcNow.ToString("o"));
            await insert.ExecuteNonQueryAsync(ct);
            await tx.CommitAsync(ct);
        }
    }

    /// <summary>
    /// Assumes MigrateAsync has run at least once, since before that the SchemaVersion table does
    /// not exist and the query fails.
    /// </summary>
    public async Task<int> GetSchemaVersionAsync(CancellationToken ct = default)
    {
        using var conn = await OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COALESCE(MAX(Version), 0) FROM SchemaVersion;";
        var v = await cmd.ExecuteScalarAsync(ct);
        // The value comes back as Int64 and is narrowed to int, matching the int versions in
        // Migrations.
        return (int)(long)(v ?? 0L);
    }

    private static async Task Exec(SqliteConnection conn, SqliteTransaction? tx, string sql, CancellationToken ct)
    {
        using var cmd = conn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = sql;
        await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>Limpa o pool de conexões do SQLite, liberando os arquivos do banco.</summary>
    public static void ReleaseFileLocks() => SqliteConnection.ClearAllPools();

    /// <summary>
    /// Each tuple holds the version, a display name stored in SchemaVersion, and the SQL script.
    /// Versions must be unique and increasing, because SchemaVersion.Version is a primary key and a
    /// duplicate would fail the insert and roll back that entry. Entries that were already applied
    /// are never rerun, so schema changes go in new entries at the end. Entries 3, 5 and 6 give
    /// every added NOT NULL column a default because SQLite refuses to add such a column without
    /// one. The unique index in entry 2 fails if any profile already has two schedules.
    /// </summary>
    private static readonly (int Version, string Name, string Sql)[] Migrations =
    {
        (1, "Esquema inicial", """
            CREATE TABLE Profiles(
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Name TEXT NOT NULL COLLATE NOCASE UNIQUE,
                SourcePath TEXT NOT NULL,
                TargetPath TEXT NOT NULL,
                Method TEXT NOT NULL,
                DeleteStrategy TEXT NOT NULL,
                SafetyFolderPath TEXT NULL,
                OptionsJson TEXT NOT NULL,
                CreatedAt TEXT NOT NULL,
                UpdatedAt TEXT NOT NULL);

            CREATE TABLE Schedules(
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                ProfileId INTEGER NOT NULL REFERENCES Profiles(Id) ON DELETE CASCADE,
                Kind TEXT NOT NULL,
                TimeOfDay TEXT NULL,
                DaysOfWeek INTEGER NULL,
                IntervalMinutes INTEGER NULL,
                DayOfMonth INTEGER NULL,
                RunOnStartup INTEGER NOT NULL DEFAULT 0,
                DelayMinutes INTEGER NULL,
                TaskName TEXT NULL,
                Enabled INTEGER NOT NULL DEFAULT 1);

            CREATE TABLE ExecutionHistory(
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                ProfileId INTEGER NULL,
                ProfileName TEXT NOT NULL,
                SourcePath TEXT NOT NULL,
                TargetPath TEXT NOT NULL,
                Method TEXT NOT NULL,
                StartedAt TEXT NOT NULL,
                FinishedAt TEXT NOT NULL,
                Status TEXT NOT NULL,
                FilesCompared INTEGER NOT NULL,
                FilesCopied INTEGER NOT NULL,
                FilesUpdated INTEGER NOT NULL,
                FilesDeleted INTEGER NOT NULL,
                FilesSkipped INTEGER NOT NULL,
                Conflicts INTEGER NOT NULL,
                Errors INTEGER NOT NULL,
                Warnings INTEGER NOT NULL,
                BytesTransferred INTEGER NOT NULL,
                Message TEXT NULL,
                SafetyFolder TEXT NULL);
            CREATE INDEX IX_ExecutionHistory_Profile ON ExecutionHistory(ProfileId, StartedAt DESC);
            CREATE INDEX IX_ExecutionHistory_Started ON ExecutionHistory(StartedAt DESC);

            CREATE TABLE ExecutionItems(
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                ExecutionId INTEGER NOT NULL REFERENCES ExecutionHistory(Id) ON DELETE CASCADE,
                OperationType TEXT NOT NULL,
                RelativePath TEXT NOT NULL,
                Outcome TEXT NOT NULL,
                Message TEXT NULL,
                Bytes INTEGER NOT NULL);
            CREATE INDEX IX_ExecutionItems_Execution ON ExecutionItems(ExecutionId);

            CREATE TABLE FileSyncStates(
                ProfileId INTEGER NOT NULL REFERENCES Profiles(Id) ON DELETE CASCADE,
                RelativePath TEXT NOT NULL,
                LastSourceSize INTEGER NULL,
                LastTargetSize INTEGER NULL,
                LastSourceModified TEXT NULL,
                LastTargetModified TEXT NULL,
                LastSourceHash TEXT NULL,
                LastTargetHash TEXT NULL,
                LastSuccessfulSyncAt TEXT NOT NULL,
                PRIMARY KEY(ProfileId, RelativePath));

            CREATE TABLE Settings(
                Key TEXT PRIMARY KEY,
                Value TEXT NOT NULL);
            """),
        (2, "Um agendamento por perfil", "CREATE UNIQUE INDEX UX_Schedules_Profile ON Schedules(ProfileId);"),
        (3, "Pastas no histórico de sincronização", "ALTER TABLE FileSyncStates ADD COLUMN IsDirectory INTEGER NOT NULL DEFAULT 0;"),
        (4, "Módulo de Sincronização FTP/FTPS", """
            CREATE TABLE FtpConnections(
                Id TEXT PRIMARY KEY,
                Name TEXT NOT NULL COLLATE NOCASE UNIQUE,
                Host TEXT NOT NULL,
                Port INTEGER NOT NULL,
                Protocol INTEGER NOT NULL,
                Username TEXT NOT NULL,
                CredentialIdentifier TEXT NOT NULL,
                TransferMode INTEGER NOT NULL,
                RequireTls12OrHigher INTEGER NOT NULL DEFAULT 1,
                CertificatePinning INTEGER NOT NULL DEFAULT 0,
                ExpectedCertificateThumbprint TEXT NULL,
                DefaultLocalPath TEXT NOT NULL,
                DefaultRemotePath TEXT NOT NULL,
                MaxParallelConnections INTEGER NOT NULL DEFAULT 4,
                TimeoutSeconds INTEGER NOT NULL DEFAULT 30,
                PreserveModTime INTEGER NOT NULL DEFAULT 1,
                SendKeepAlive INTEGER NOT NULL DEFAULT 1,
                CreatedAt TEXT NOT NULL,
                LastUsedAt TEXT NULL);

            CREATE TABLE FtpTasks(
                Id TEXT PRIMARY KEY,
                Name TEXT NOT NULL COLLATE NOCASE UNIQUE,
                Description TEXT NOT NULL,
                ConnectionProfileId TEXT NOT NULL REFERENCES FtpConnections(Id) ON DELETE CASCADE,
                SourceLocalPath TEXT NOT NULL,
                TargetRemotePath TEXT NOT NULL,
                Method INTEGER NOT NULL,
                IncludedPathsJson TEXT NOT NULL,
                ExclusionPatternsJson TEXT NOT NULL,
                RequireChecklistApproval INTEGER NOT NULL DEFAULT 1,
                BackupBeforeOverwrite INTEGER NOT NULL DEFAULT 1,
                ProhibitRemoteDeletions INTEGER NOT NULL DEFAULT 1,
                CreatedAt TEXT NOT NULL,
                LastExecutedAt TEXT NULL);

            CREATE TABLE FtpHistory(
                Id TEXT PRIMARY KEY,
                TaskId TEXT NOT NULL,
                TaskName TEXT NOT NULL,
                ConnectionName TEXT NOT NULL,
                ExecutedAt TEXT NOT NULL,
                Status INTEGER NOT NULL,
                TotalFiles INTEGER NOT NULL,
                ProcessedFiles INTEGER NOT NULL,
                FailedFiles INTEGER NOT NULL,
                TotalBytesTransferred INTEGER NOT NULL,
                DurationMs INTEGER NOT NULL,
                ErrorMessage TEXT NULL,
                FilesAffectedJson TEXT NOT NULL);
            CREATE INDEX IX_FtpHistory_Task ON FtpHistory(TaskId, ExecutedAt DESC);
            CREATE INDEX IX_FtpHistory_Executed ON FtpHistory(ExecutedAt DESC);
            """),
        (5, "Recursos Avançados FTP e Webhooks", """
            ALTER TABLE FtpConnections ADD COLUMN DefaultWebhookUrl TEXT NULL;
            ALTER TABLE FtpConnections ADD COLUMN DefaultWebhookType INTEGER NOT NULL DEFAULT 0;

            ALTER TABLE FtpTasks ADD COLUMN UseAtomicUpload INTEGER NOT NULL DEFAULT 1;
            ALTER TABLE FtpTasks ADD COLUMN WebhookUrl TEXT NULL;
            ALTER TABLE FtpTasks ADD COLUMN WebhookType INTEGER NOT NULL DEFAULT 0;
            ALTER TABLE FtpTasks ADD COLUMN NotifyOnCompletion INTEGER NOT NULL DEFAULT 0;
            ALTER TABLE FtpTasks ADD COLUMN FrameworkPreset INTEGER NOT NULL DEFAULT 0;
            ALTER TABLE FtpTasks ADD COLUMN EnableMaintenanceMode INTEGER NOT NULL DEFAULT 0;
            ALTER TABLE FtpTasks ADD COLUMN MaintenanceFileName TEXT NULL DEFAULT '.maintenance';
            """),
        (6, "Selecao persistente FTP (excecoes) e parametros de comparacao", """
            ALTER TABLE FtpTasks ADD COLUMN ExcludedPathsJson TEXT NOT NULL DEFAULT '[]';
            ALTER TABLE FtpTasks ADD COLUMN ComparisonStrategy INTEGER NOT NULL DEFAULT 0;
            ALTER TABLE FtpTasks ADD COLUMN TimestampToleranceSeconds INTEGER NOT NULL DEFAULT 2;
            ALTER TABLE FtpTasks ADD COLUMN MaxRemoteDeletePercentage REAL NOT NULL DEFAULT 0.2;
            ALTER TABLE FtpTasks ADD COLUMN RequireExplicitChecklistConfirmation INTEGER NOT NULL DEFAULT 1;
            """),
    };
}
