using System;
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>One structured log record.</summary>
public sealed record LogEntry(
    DateTimeOffset Timestamp,
    LogSeverity Severity,
    string Category,
    string Message,
    string? Detail = null);
