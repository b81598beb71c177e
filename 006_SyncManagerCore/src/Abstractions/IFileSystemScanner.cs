/*
 * Contract for scanning a root folder into a ScanResult, with optional progress.
 */
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public interface IFileSystemScanner
{
    Task<ScanResult> ScanAsync(string root, ScanOptions options, IProgress<ScanProgress>? progress, CancellationToken ct);
}
