#if NETFRAMEWORK
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SyncManager.Persistence;

/// <summary>
/// No .NET Framework o Microsoft.Data.Sqlite não tem a transação assíncrona; estas extensões
/// dão às chamadas do net8.0 a mesma forma, síncrona por baixo.
/// </summary>
internal static class SqliteNet48Compat
{
    public static ValueTask<SqliteTransaction> BeginTransactionAsync(this SqliteConnection c, CancellationToken ct = default) =>
        new(c.BeginTransaction());

    public static Task CommitAsync(this DbTransaction t, CancellationToken ct = default)
    {
        t.Commit();
        return Task.CompletedTask;
    }
}
#endif
