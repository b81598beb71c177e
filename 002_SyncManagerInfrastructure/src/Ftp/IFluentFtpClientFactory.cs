using FluentFTP;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Infrastructure.Ftp;

public interface IFluentFtpClientFactory
{
    /// <summary>
    /// explicitPassword lets a caller supply a password not stored in the profile; logCallback
    /// receives FluentFTP's protocol log lines.
    /// </summary>
    System.Threading.Tasks.Task<AsyncFtpClient> CreateClientAsync(
        FtpConnectionProfile profile,
        string? explicitPassword = null,
        Action<FtpLogEntry>? logCallback = null,
        CancellationToken ct = default);
}
