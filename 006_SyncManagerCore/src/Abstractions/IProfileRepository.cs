/*
 * Profile storage contract plus the exception for a duplicate profile name.
 */
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public sealed class DuplicateProfileNameException : Exception
{
    public DuplicateProfileNameException(string name) : base($"Já existe um perfil chamado \"{name}\".")
    {
    }
}

public interface IProfileRepository
{
    Task<IReadOnlyList<SyncProfile>> GetAllAsync(CancellationToken ct = default);

    Task<SyncProfile?> GetAsync(int id, CancellationToken ct = default);

    Task<SyncProfile> SaveAsync(SyncProfile profile, CancellationToken ct = default);

    Task DeleteAsync(int id, CancellationToken ct = default);

    /// <summary>
    /// excludingId defaults to 0, so a call without it checks the name against every profile id.
    /// </summary>
    Task<bool> NameExistsAsync(string name, int excludingId = 0, CancellationToken ct = default);
}
