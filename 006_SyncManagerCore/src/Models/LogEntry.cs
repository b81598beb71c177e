using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// One log line.
/// </summary>
public sealed record LogEntry(
    DateTimeOffset Time,
    LogSeverity Severity,
    string Event,
    string? Detail);
