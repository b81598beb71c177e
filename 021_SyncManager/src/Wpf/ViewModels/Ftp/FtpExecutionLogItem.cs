/*
 * Holds one log line: its creation time, its text and a severity label that defaults to INFO.
 */
using System;

namespace SyncManager.Wpf.ViewModels.Ftp;

public sealed class FtpExecutionLogItem
{
    public DateTime Timestamp { get; } = DateTime.Now;
    public string Message { get; init; } = string.Empty;
    public string Severity { get; init; } = "INFO";
}
