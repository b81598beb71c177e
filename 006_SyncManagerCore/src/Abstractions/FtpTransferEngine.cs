/*
 * Plain data carriers for FTP transfers: a progress snapshot with counters for the whole batch and
 * the current file, and one logged protocol line. Each percentage is computed on read from its
 * byte pair and falls back to 0 when the total is zero. That avoids dividing by zero for empty
 * files or batches.
 */
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public class FtpTransferProgressInfo
{
    public int TotalFiles { get; set; }
    public int CompletedFiles { get; set; }
    public int PendingFiles { get; set; }
    public int FailedFiles { get; set; }
    public int IgnoredFiles { get; set; }

    public long TotalBytes { get; set; }
    public long TransferredBytes { get; set; }
    /// <summary>
    /// For example, 250 of 1000 bytes gives 25.0; a TotalBytes of 0 gives 0.0 rather than NaN.
    /// </summary>
    public double ProgressPercentage => TotalBytes > 0 ? (double)TransferredBytes / TotalBytes * 100.0 : 0.0;

    public double TransferRateBytesPerSec { get; set; }
    /// <summary>
    /// Null when no estimate is available.
    /// </summary>
    public TimeSpan? EstimatedTimeRemaining { get; set; }

    public long CurrentFileTotalBytes { get; set; }
    public long CurrentFileTransferredBytes { get; set; }
    public double CurrentFileProgressPercentage => CurrentFileTotalBytes > 0 ? (double)CurrentFileTransferredBytes / CurrentFileTotalBytes * 100.0 : 0.0;

    public string CurrentFileRelativePath { get; set; } = string.Empty;
    public string CurrentOperationDescription { get; set; } = string.Empty;
}

public class FtpProtocolLogEntry
{
    public DateTime Timestamp { get; set; } = DateTime.Now;
    public string Message { get; set; } = string.Empty;
    public bool IsCommand { get; set; } // Diferencia entre comando enviado ou resposta recebida do servidor
    /// <summary>
    /// Derived from IsCommand only, so it is never stored separately.
    /// </summary>
    public string Direction => IsCommand ? "CMD" : "RESP";

    /// <summary>
    /// Keeps the property defaults: the current local time and an empty message.
    /// </summary>
    public FtpProtocolLogEntry() { }

    public FtpProtocolLogEntry(string message, bool isCommand = false)
    {
        Message = message;
        IsCommand = isCommand;
        // Local time, taken when the entry is built.
        Timestamp = DateTime.Now;
    }
}
