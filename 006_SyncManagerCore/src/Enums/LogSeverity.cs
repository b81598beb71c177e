namespace SyncManager.Core.Enums;

/// <summary>Severity of a single log entry.</summary>
public enum LogSeverity
{
    /// <summary>
    /// The numbers rise with severity, so comparisons such as &gt;= Warning select warnings and
    /// errors.
    /// </summary>
    Info = 0,
    Warning = 1,
    Error = 2
}
