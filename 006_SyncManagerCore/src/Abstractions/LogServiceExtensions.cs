/*
 * Shorthand logging helpers over ILogService.Write.
 */
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public static class LogServiceExtensions
{
    /// <summary>
    /// Each helper wraps its arguments in a LogEntry with a fixed severity and the local time with
    /// offset; detail may stay null.
    /// </summary>
    public static void Info(this ILogService log, string evt, string? detail = null) =>
        log.Write(new LogEntry(DateTimeOffset.Now, LogSeverity.Info, evt, detail));

    public static void Warning(this ILogService log, string evt, string? detail = null) =>
        log.Write(new LogEntry(DateTimeOffset.Now, LogSeverity.Warning, evt, detail));

    public static void Error(this ILogService log, string evt, string? detail = null) =>
        log.Write(new LogEntry(DateTimeOffset.Now, LogSeverity.Error, evt, detail));
}
