using System;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

/// <summary>Writes structured log entries to the user's local log folder.</summary>
public interface ILogService
{
    /// <summary>Folder where the log files live.</summary>
    string LogDirectory { get; }

    /// <summary>Raised when a new log entry has been written.</summary>
    event Action<LogEntry>? EntryWritten;

    /// <summary>
    /// Writes one entry. Listeners on EntryWritten are notified of each written entry.
    /// </summary>
    void Write(LogEntry entry);
}
