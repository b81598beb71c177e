/*
 * Stores FTP passwords as per-user DPAPI-encrypted files, one file per credential identifier in a
 * vault folder. GetFilePath turns identifiers into file names. Saving encrypts the UTF-8 bytes
 * with a fixed entropy value and overwrites the file, reading reverses this, and deleting removes
 * the file. Only the same Windows user, with the same entropy, can decrypt what was saved.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Abstractions;

namespace SyncManager.Infrastructure.Security
{
    /// <summary>
    /// Implementação de <see cref="IFtpCredentialStore"/> que criptografa e persiste credenciais
    /// de FTP no disco local utilizando a Data Protection API (DPAPI) do Windows (CurrentUser).
    /// Nenhuma senha é armazenada em arquivo de configuração ou texto claro.
    /// </summary>
    public sealed class DpapiFtpCredentialStore : IFtpCredentialStore
    {
        /// <summary>
        /// Extra entropy passed to both Protect and Unprotect; changing it makes every previously
        /// saved file fail to decrypt, which GetPasswordAsync reports as null.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("FileSync.Ftp.Security.Salt.2026");
        private readonly string _credentialsDirectory;

        /// <summary>
        /// Inicializa o repositório de credenciais criptografadas DPAPI.
        /// </summary>
        /// <param name="baseDirectory">Diretório base onde os arquivos criptografados serão armazenados (ex: %LocalAppData%\SyncManager\Vault).</param>
        public DpapiFtpCredentialStore(string? baseDirectory = null)
        {
            if (baseDirectory == null)
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                baseDirectory = System.IO.Path.Combine(appData, "SyncManager", "Vault");
            }

            _credentialsDirectory = baseDirectory;
            // Creates the vault folder up front; an existing folder is left unchanged.
            Directory.CreateDirectory(_credentialsDirectory);
        }

        private string GetFilePath(string credentialIdentifier)
        {
            // Characters invalid in file names become "_". Example: "ftp:prod" becomes
            // "ftp_prod.cred" on Windows, so identifiers differing only in such characters share
            // one file.
            var safeName = string.Join("_", credentialIdentifier.Split(Path.GetInvalidFileNameChars()));
            return Path.Combine(_credentialsDirectory, safeName + ".cred");
        }

        /// <inheritdoc/>
        public Task SavePasswordAsync(string credentialIdentifier, string password, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(credentialIdentifier))
            {
                throw new ArgumentException("Identificador de credencial não pode ser vazio.", nameof(credentialIdentifier));
            }

            // A null password throws here from Encoding.GetBytes, before anything is written.
            var plainBytes = Encoding.UTF8.GetBytes(password);
            var encryptedBytes = ProtectedData.Protect(plainBytes, Entropy, DataProtectionScope.CurrentUser);

            var filePath = GetFilePath(credentialIdentifier);
            // Replaces any earlier file for the same identifier.
            File.WriteAllBytes(filePath, encryptedBytes);

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task<string?> GetPasswordAsync(string credentialIdentifier, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(credentialIdentifier))
            {
                return Task.FromResult<string?>(null);
            }

            var filePath = GetFilePath(credentialIdentifier);
            if (!File.Exists(filePath))
            {
                return Task.FromResult<string?>(null);
            }

            try
            {
                var encryptedBytes = File.ReadAllBytes(filePath);
                var plainBytes = ProtectedData.Unprotect(encryptedBytes, Entropy, DataProtectionScope.CurrentUser);
                var plainPassword = Encoding.UTF8.GetString(plainBytes);
                return Task.FromResult<string?>(plainPassword);
            }
            catch
            {
                // Any read or decrypt failure, such as a file saved by another Windows user,
                // yields null just like a missing credential; the client factory then connects
                // with an empty password.
                return Task.FromResult<string?>(null);
            }
        }

        /// <inheritdoc/>
        public Task DeletePasswordAsync(string credentialIdentifier, CancellationToken ct = default)
        {
            // Blank identifiers and missing files are ignored without error.
            if (!string.IsNullOrWhiteSpace(credentialIdentifier))
            {
                var filePath = GetFilePath(credentialIdentifier);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }

            return Task.CompletedTask;
        }
    }
}
