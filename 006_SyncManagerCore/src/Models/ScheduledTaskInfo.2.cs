using System;

namespace SyncManager.Core.Models;

/// <summary>Scheduled-task diagnostics for a profile schedule.</summary>
public sealed record ScheduledTaskInfo(
    bool Exists,
    string TaskPath,
    bool Enabled,
    DateTime? NextRunTimeUtc,
    DateTime? LastRunTimeUtc,
    uint LastResult);
