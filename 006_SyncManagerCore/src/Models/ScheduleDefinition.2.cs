using System;
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Named recurrence kinds shown in the profile editor.
/// </summary>
public enum ScheduleKind
{
    /// <summary>
    /// None (0) is the default, meaning no recurrence.
    /// </summary>
    None = 0,
    Daily,
    Weekly,
    EveryHours,
    Monthly
}

/// <summary>Weekday mask for weekly recurrence.</summary>
[Flags]
public enum WeekDays
{
    /// <summary>
    /// Each day is one bit starting with Sunday = 1, so Weekdays is 62 (Monday to Friday) and All
    /// is 127.
    /// </summary>
    None = 0,
    Sunday = 1 << 0,
    Monday = 1 << 1,
    Tuesday = 1 << 2,
    Wednesday = 1 << 3,
    Thursday = 1 << 4,
    Friday = 1 << 5,
    Saturday = 1 << 6,
    Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday,
    All = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday,
}

#if false // Repeat of ScheduleDefinition.cs, left out of the build.
/// <summary>
/// Persisted scheduling settings for a synchronization profile.
/// </summary>
public sealed class ScheduleDefinition
{
    /// <summary>
    /// A schedule is tied to a profile by this id rather than by a key of its own.
    /// </summary>
    public int ProfileId { get; set; }

    /// <summary>Whether the schedule is active.</summary>
    public bool Enabled { get; set; }

    /// <summary><c>HH:mm</c> wall-clock time in the local time zone.</summary>
    public string StartTime { get; set; } = "09:00";

    /// <summary>
    /// Only the fields that match Kind are meaningful: Weekdays for Weekly, DayOfMonth for Monthly.
    /// </summary>
    public ScheduleKind Kind { get; set; } = ScheduleKind.None;

    /// <summary>Bit-mask of <see cref="WeekDays"/> used for weekly recurrence.</summary>
    public WeekDays Weekdays { get; set; } = WeekDays.None;

    /// <summary>Day of month (1-31) used when <see cref="Kind"/> is Monthly.</summary>
    public int DayOfMonth { get; set; } = 1;

    /// <summary>Repeat every N minutes after the first run. 0 disables repetition.</summary>
    public int RepeatMinutes { get; set; }

    /// <summary>Upper bound, e.g. <c>1 day</c> or <c>2 hours 30 minutes</c>. Empty when unset.</summary>
    public string StopAfter { get; set; } = string.Empty;

    /// <summary>True when the task should stop if running on batteries.</summary>
    public bool HasBattery { get; set; }

    /// <summary>
    /// Per-profile revision used to detect stale saves.
    /// </summary>
    public int RevisionNumber { get; set; }
}
#endif
