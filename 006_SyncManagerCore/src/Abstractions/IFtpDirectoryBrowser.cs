using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

/// <summary>
/// Connects to FTP/FTPS, lists the contents of a remote directory and closes
/// the session. Pure directory listing — no transfer/sync.
/// </summary>
public interface IFtpDirectoryBrowser
{
    /// <param name="profile">The FTP/FTPS profile to connect with.</param>
    /// <param name="remotePath">The directory to list.</param>
    /// <param name="ct">Cancellation token for the connection + listing.</param>
    /// <param name="explicitPassword">Optional password typed interactively by
    /// the user right before connecting.</param>
    Task<IReadOnlyList<FtpRemoteItem>> ListDirectoryAsync(
        FtpConnectionProfile profile,
        string remotePath,
        CancellationToken ct = default,
        string? explicitPassword = null);
}
