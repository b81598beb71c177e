/*
 * Lists one remote FTP folder without recursion. A client made by the factory connects, fetches
 * the listing of the path, keeps only files and directories, and maps each one to an
 * FtpRemoteItem. The client is disconnected and disposed in finally whatever the outcome. Any
 * error during that cleanup is swallowed, so it can't replace the listing's own result or
 * exception.
 */
using FluentFTP;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;

namespace SyncManager.Infrastructure.Ftp
{
    /// <summary>
    /// Lista uma única pasta remota (sem recursão) para o navegador de pastas do FTP.
    /// </summary>
    public sealed class FtpDirectoryBrowser : IFtpDirectoryBrowser
    {
        private readonly IFluentFtpClientFactory _clientFactory;

        public FtpDirectoryBrowser(IFluentFtpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyList<FtpRemoteItem>> ListDirectoryAsync(
            FtpConnectionProfile profile,
            string remotePath,
            CancellationToken ct = default,
            string? explicitPassword = null)
        {
            // A new client is created on every call and owned by this method; nothing is shared
            // between calls.
            var client = await _clientFactory.CreateClientAsync(profile, explicitPassword, null, ct);
            try
            {
                await client.Connect(ct);
                // A blank or whitespace path means the server root.
                var path = string.IsNullOrWhiteSpace(remotePath) ? "/" : remotePath;
                var listing = await client.GetListing(path, ct);
                // Links and other object types are dropped; directories get Size 0.
                return listing
                    .Where(static i => i.Type is FtpObjectType.File or FtpObjectType.Directory)
                    .Select(static i => new FtpRemoteItem
                    {
                        Name = i.Name,
                        FullPath = i.FullName,
                        IsDirectory = i.Type == FtpObjectType.Directory,
                        Size = i.Type == FtpObjectType.File ? i.Size : 0,
                        // O servidor que não informa a data devolve DateTime.MinValue.
                        ModifiedTime = i.Modified == DateTime.MinValue ? null : i.Modified
                    })
                    .ToList();
            }
            finally
            {
                try
                {
                    if (client.IsConnected)
                    {
                        // CancellationToken.None lets the disconnect still run after ct has been
                        // cancelled.
                        await client.Disconnect(CancellationToken.None);
                    }
                    client.Dispose();
                }
                catch { }
            }
        }
    }
}
