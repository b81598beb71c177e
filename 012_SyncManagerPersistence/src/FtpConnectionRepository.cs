/*
 * Stores FTP connection profiles in the SQLite table FtpConnections and reads them back. Each
 * method gets a fresh connection from the shared Database, runs one parameterized command and
 * disposes both when it returns. Values are written as SQLite-friendly types: the Guid as text,
 * enums as int, booleans as 0/1 and dates as round-trip strings. MapConnection turns them back
 * into profiles by column position, so both SELECT lists must keep its column order. SaveAsync
 * inserts or updates by Id and reports constraint failures as a duplicate-name exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Persistence;

public sealed class FtpConnectionRepository : IFtpConnectionRepository
{
    /// <summary>
    /// Only used to open a new connection per call; no connection or transaction is held between
    /// calls.
    /// </summary>
    private readonly Database _db;

    public FtpConnectionRepository(Database db)
    {
        _db = db;
    }

    public async Task<IReadOnlyList<FtpConnectionProfile>> GetAllAsync(CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        // COLLATE NOCASE makes the sort case-insensitive, so "alpha" comes before "Beta". The 21
        // columns are read by index 0 to 20 in MapConnection and must stay in this order.
        cmd.CommandText = @"SELECT Id, Name, Host, Port, Protocol, Username, CredentialIdentifier,
       TransferMode, RequireTls12OrHigher, CertificatePinning, ExpectedCertificateThumbprint,
       DefaultLocalPath, DefaultRemotePath, MaxParallelConnections, TimeoutSeconds,
       PreserveModTime, SendKeepAlive, CreatedAt, LastUsedAt,
       DefaultWebhookUrl, DefaultWebhookType
FROM FtpConnections
ORDER BY Name COLLATE NOCASE ASC;";

        using var reader = await cmd.ExecuteReaderAsync(ct);
        var list = new List<FtpConnectionProfile>();
        while (await reader.ReadAsync(ct))
        {
            list.Add(MapConnection(reader));
        }
        return list;
    }

    public async Task<FtpConnectionProfile?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"SELECT Id, Name, Host, Port, Protocol, Username, CredentialIdentifier,
       TransferMode, RequireTls12OrHigher, CertificatePinning, ExpectedCertificateThumbprint,
       DefaultLocalPath, DefaultRemotePath, MaxParallelConnections, TimeoutSeconds,
       PreserveModTime, SendKeepAlive, CreatedAt, LastUsedAt,
       DefaultWebhookUrl, DefaultWebhookType
FROM FtpConnections
WHERE Id = $id;";
        // Ids are stored as text, so the Guid is passed in the same ToString() form SaveAsync
        // writes; any other format would not match.
        cmd.Parameters.AddWithValue("$id", id.ToString());

        using var reader = await cmd.ExecuteReaderAsync(ct);
        // Only the first row is read and null comes back when none matches; Id is the conflict key
        // of the upsert, so a second row is not expected.
        return await reader.ReadAsync(ct) ? MapConnection(reader) : null;
    }

    public async Task<FtpConnectionProfile> SaveAsync(FtpConnectionProfile profile, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        // A new Id inserts a row, while an existing Id updates it in place. CreatedAt is left out
        // of the SET list, so an update keeps the stored creation time even if the profile carries
        // another one.
        cmd.CommandText = @"INSERT INTO FtpConnections(
    Id, Name, Host, Port, Protocol, Username, CredentialIdentifier,
    TransferMode, RequireTls12OrHigher, CertificatePinning, ExpectedCertificateThumbprint,
    DefaultLocalPath, DefaultRemotePath, MaxParallelConnections, TimeoutSeconds,
    PreserveModTime, SendKeepAlive, CreatedAt, LastUsedAt,
    DefaultWebhookUrl, DefaultWebhookType)
VALUES(
    $id, $name, $host, $port, $protocol, $username, $credId,
    $transferMode, $tls, $pinning, $thumbprint,
    $localPath, $remotePath, $parallel, $timeout,
    $modTime, $keepAlive, $created, $lastUsed,
    $webhookUrl, $webhookType)
ON CONFLICT(Id) DO UPDATE SET
    Name = excluded.Name,
    Host = excluded.Host,
    Port = excluded.Port,
    Protocol = excluded.Protocol,
    Username = excluded.Username,
    CredentialIdentifier = excluded.CredentialIdentifier,
    TransferMode = excluded.TransferMode,
    RequireTls12OrHigher = excluded.RequireTls12OrHigher,
    CertificatePinning = excluded.CertificatePinning,
    ExpectedCertificateThumbprint = excluded.ExpectedCertificateThumbprint,
    DefaultLocalPath = excluded.DefaultLocalPath,
    DefaultRemotePath = excluded.DefaultRemotePath,
    MaxParallelConnections = excluded.MaxParallelConnections,
    TimeoutSeconds = excluded.TimeoutSeconds,
    PreserveModTime = excluded.PreserveModTime,
    SendKeepAlive = excluded.SendKeepAlive,
    LastUsedAt = excluded.LastUsedAt,
    DefaultWebhookUrl = excluded.DefaultWebhookUrl,
    DefaultWebhookType = excluded.DefaultWebhookType;";

        cmd.Parameters.AddWithValue("$id", profile.Id.ToString());
        cmd.Parameters.AddWithValue("$name", profile.Name);
        cmd.Parameters.AddWithValue("$host", profile.Host);
        cmd.Parameters.AddWithValue("$port", profile.Port);
        cmd.Parameters.AddWithValue("$protocol", (int)profile.Protocol);
        cmd.Parameters.AddWithValue("$username", profile.Username);
        cmd.Parameters.AddWithValue("$credId", profile.CredentialIdentifier);
        cmd.Parameters.AddWithValue("$transferMode", (int)profile.TransferMode);
        cmd.Parameters.AddWithValue("$tls", profile.RequireTls12OrHigher ? 1 : 0);
        cmd.Parameters.AddWithValue("$pinning", profile.CertificatePinning ? 1 : 0);
        // A null thumbprint is sent as DBNull.Value so the column holds SQL NULL, which
        // MapConnection reads back as null.
        cmd.Parameters.AddWithValue("$thumbprint", (object?)profile.ExpectedCertificateThumbprint ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$localPath", profile.DefaultLocalPath);
        cmd.Parameters.AddWithValue("$remotePath", profile.DefaultRemotePath);
        cmd.Parameters.AddWithValue("$parallel", profile.MaxParallelConnections);
        cmd.Parameters.AddWithValue("$timeout", profile.TimeoutSeconds);
        cmd.Parameters.AddWithValue("$modTime", profile.PreserveModTime ? 1 : 0);
        cmd.Parameters.AddWithValue("$keepAlive", profile.SendKeepAlive ? 1 : 0);
        // The "O" round-trip format keeps fractional seconds and the DateTime kind or offset,
        // which DateTime.Parse in MapConnection reads back.
        cmd.Parameters.AddWithValue("$created", profile.CreatedAt.ToString("O"));
        cmd.Parameters.AddWithValue("$lastUsed", profile.LastUsedAt?.ToString("O") ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("$webhookUrl", (object?)profile.DefaultWebhookUrl ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$webhookType", (int)profile.DefaultWebhookType);

        try
        {
            await cmd.ExecuteNonQueryAsync(ct);
        }
        catch (SqliteException ex) when (ex.SqliteErrorCode == 19)
        {
            // SQLite error code 19 is the constraint-violation code. Every such failure from this
            // statement is reported as a duplicate name carrying profile.Name, and other SQLite
            // errors pass through unchanged.
            throw new DuplicateFtpConnectionNameException(profile.Name);
        }

        // Returns the same instance that was passed in, unchanged. After an update its CreatedAt
        // may differ from the stored value.
        return profile;
    }

    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "DELETE FROM FtpConnections WHERE Id = $id;";
        cmd.Parameters.AddWithValue("$id", id.ToString());
        // An unknown Id deletes zero rows and does not throw.
        await cmd.ExecuteNonQueryAsync(ct);
    }

    public async Task<bool> NameExistsAsync(string name, Guid excludingId, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        using var cmd = conn.CreateCommand();
        // The name test ignores case, and excludingId leaves out the profile being edited. For
        // example, with a stored "Backup" under Id A, ("backup", A) counts 0 and gives false,
        // while ("backup", B) counts 1 and gives true.
        cmd.CommandText = "SELECT COUNT(1) FROM FtpConnections WHERE Name = $name COLLATE NOCASE AND Id <> $id;";
        cmd.Parameters.AddWithValue("$name", name);
        cmd.Parameters.AddWithValue("$id", excludingId.ToString());
        var result = await cmd.ExecuteScalarAsync(ct);
        // COUNT comes back boxed as a 64-bit integer; Convert.ToInt64 unboxes it before the zero
        // test.
        return Convert.ToInt64(result) > 0;
    }

    /// <summary>
    /// Reads each column by position. A flag column is true only when it holds exactly 1, and any
    /// other number gives false. The FieldCount checks on indexes 19 and 20 let a shorter row map
    /// to a null webhook URL and FtpWebhookType.None. NULL in those two columns gives the same
    /// result.
    /// </summary>
    private static FtpConnectionProfile MapConnection(SqliteDataReader r)
    {
        return new FtpConnectionProfile
        {
            Id = Guid.Parse(r.GetString(0)),
            Name = r.GetString(1),
            Host = r.GetString(2),
            Port = r.GetInt32(3),
            Protocol = (FtpProtocol)r.GetInt32(4),
            Username = r.GetString(5),
            CredentialIdentifier = r.GetString(6),
            TransferMode = (FtpTransferMode)r.GetInt32(7),
            RequireTls12OrHigher = r.GetInt32(8) == 1,
            CertificatePinning = r.GetInt32(9) == 1,
            ExpectedCertificateThumbprint = r.IsDBNull(10) ? null : r.GetString(10),
            DefaultLocalPath = r.GetString(11),
            DefaultRemotePath = r.GetString(12),
            MaxParallelConnections = r.GetInt32(13),
            TimeoutSeconds = r.GetInt32(14),
            PreserveModTime = r.GetInt32(15) == 1,
            SendKeepAlive = r.GetInt32(16) == 1,
            CreatedAt = DateTime.Parse(r.GetString(17)),
            LastUsedAt = r.IsDBNull(18) ? null : DateTime.Parse(r.GetString(18)),
            DefaultWebhookUrl = r.FieldCount > 19 && !r.IsDBNull(19) ? r.GetString(19) : null,
            DefaultWebhookType = r.FieldCount > 20 && !r.IsDBNull(20) ? (FtpWebhookType)r.GetInt32(20) : FtpWebhookType.None
        };
    }
}
