/*
 * Streams FTP diagnostic results for a profile and password, one result at a time, cancellably.
 */
using System.Collections.Generic;
using System.Threading;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public interface IFtpDiagnosticService
{
    IAsyncEnumerable<FtpDiagnosticResult> RunDiagnosticsAsync(FtpConnectionProfile profile, string password, CancellationToken ct = default);
}
