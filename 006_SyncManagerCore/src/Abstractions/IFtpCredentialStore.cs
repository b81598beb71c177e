/*
 * Contract for storing, reading and deleting a password under a credential identifier.
 */
namespace SyncManager.Core.Abstractions;

public interface IFtpCredentialStore
{
    Task SavePasswordAsync(string credentialIdentifier, string password, CancellationToken ct = default);
    /// <summary>
    /// The result is nullable, so callers must handle a missing password.
    /// </summary>
    Task<string?> GetPasswordAsync(string credentialIdentifier, CancellationToken ct = default);
    Task DeletePasswordAsync(string credentialIdentifier, CancellationToken ct = default);
}
