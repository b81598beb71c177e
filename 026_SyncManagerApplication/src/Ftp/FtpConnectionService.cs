/*
 * Manages saved FTP connection profiles. Storage goes to a repository, while passwords live in a
 * separate credential store under an identifier the profile carries. Saving checks name, host and
 * port before any write. It then stores a supplied password and sets CredentialIdentifier, and
 * only after that persists the profile. Deleting removes the stored password before the profile,
 * and password lookup goes from profile id to identifier to store.
 */
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;

namespace SyncManager.Application.Ftp;

public sealed class FtpConnectionService : IFtpConnectionService
{
    private readonly IFtpConnectionRepository _repository;
    private readonly IFtpCredentialStore _credentialStore;

    public FtpConnectionService(IFtpConnectionRepository repository, IFtpCredentialStore credentialStore)
    {
        _repository = repository;
        _credentialStore = credentialStore;
    }

    public async Task<IReadOnlyList<FtpConnectionProfile>> GetAllAsync(CancellationToken ct = default) =>
        await _repository.GetAllAsync(ct);

    public async Task<FtpConnectionProfile?> GetByIdAsync(Guid id, CancellationToken ct = default) =>
        await _repository.GetByIdAsync(id, ct);

    public async Task SaveAsync(FtpConnectionProfile profile, string? password = null, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(profile.Name))
            throw new ArgumentException("O nome do perfil é obrigatório.", nameof(profile));
        if (string.IsNullOrWhiteSpace(profile.Host))
            throw new ArgumentException("O endereço do host é obrigatório.", nameof(profile));
        // Accepts only the valid TCP port range, so 0, negatives and anything above 65535 are
        // rejected.
        if (profile.Port <= 0 || profile.Port > 65535)
            throw new ArgumentOutOfRangeException(nameof(profile), "A porta deve estar entre 1 e 65535.");

        // Save the password to the credential store if provided
        if (password != null)
        {
            // The key depends only on the profile id, so every password saved for one profile uses
            // the same key.
            var targetName = $"FileSync_Ftp_{profile.Id}";
            await _credentialStore.SavePasswordAsync(targetName, password, ct);
            profile.CredentialIdentifier = targetName;
        }

        // A null password leaves CredentialIdentifier as it was, so an earlier stored password
        // stays linked.
        await _repository.SaveAsync(profile, ct);
    }

    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        var profile = await _repository.GetByIdAsync(id, ct);
        if (profile is not null)
        {
            if (!string.IsNullOrEmpty(profile.CredentialIdentifier))
            {
                await _credentialStore.DeletePasswordAsync(profile.CredentialIdentifier, ct);
            }
            await _repository.DeleteAsync(id, ct);
        }
    }

    public async Task<string?> GetPasswordAsync(Guid id, CancellationToken ct = default)
    {
        var profile = await _repository.GetByIdAsync(id, ct);
        // A missing profile, a profile without a credential and a store miss all return an empty
        // string, never null.
        if (profile == null || string.IsNullOrEmpty(profile.CredentialIdentifier))
            return string.Empty;

        return await _credentialStore.GetPasswordAsync(profile.CredentialIdentifier, ct) ?? string.Empty;
    }
}
