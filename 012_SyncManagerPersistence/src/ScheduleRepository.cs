/*
 * Keeps at most one schedule per profile in the Schedules table and converts rows to
 * ScheduleDefinition objects. Reads select the shared column list into the private Row type, and
 * ToModel turns each Row into a model, filling defaults where columns are NULL. SaveAsync
 * validates first, then upserts keyed on ProfileId and reads back the row id in the same command.
 * Every method opens and disposes its own connection from Database.
 */
using System.Globalization;
using Dapper;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;

namespace SyncManager.Persistence;

public sealed class ScheduleRepository : IScheduleRepository
{
    private readonly Database _db;

    /// <summary>
    /// Both SELECTs use this list, and its names must match Row's properties because Dapper maps
    /// result columns to properties by name.
    /// </summary>
    private const string Columns =
        "Id, ProfileId, Kind, TimeOfDay, DaysOfWeek, IntervalMinutes, DayOfMonth, RunOnStartup, DelayMinutes, TaskName, Enabled";

    public ScheduleRepository(Database db) => _db = db;

    public async Task<ScheduleDefinition?> GetByProfileAsync(int profileId, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        // QuerySingleOrDefault yields null when no row matches, which is returned as null; more
        // than one matching row would throw.
        var row = await conn.QuerySingleOrDefaultAsync<Row>(
            new CommandDefinition($"SELECT {Columns} FROM Schedules WHERE ProfileId = @profileId",
                new { profileId }, cancellationToken: ct));
        return row is null ? null : ToModel(row);
    }

    public async Task<IReadOnlyDictionary<int, ScheduleDefinition>> GetAllAsync(CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        var rows = await conn.QueryAsync<Row>(
            new CommandDefinition($"SELECT {Columns} FROM Schedules", cancellationToken: ct));
        return rows.Select(ToModel).ToDictionary(s => s.ProfileId);
    }

    public async Task<ScheduleDefinition> SaveAsync(ScheduleDefinition s, CancellationToken ct = default)
    {
        // Invalid definitions never reach the database, and all problem messages are joined with
        // spaces into a single ArgumentException.
        var problems = s.Validate();
        if (problems.Count > 0)
            throw new ArgumentException(string.Join(" ", problems));

        using var conn = await _db.OpenAsync(ct);
        // The trailing SELECT reads Id by ProfileId because the update path inserts no new row, so
        // the id is fetched the same way in both cases. TimeOfDay is written as hh:mm, so 7:30:45
        // is stored as "07:30" and reads back as 07:30.
        var id = await conn.ExecuteScalarAsync<long>(new CommandDefinition(
            """
            INSERT INTO Schedules(ProfileId, Kind, TimeOfDay, DaysOfWeek, IntervalMinutes, DayOfMonth, RunOnStartup, DelayMinutes, TaskName, Enabled)
            VALUES(@ProfileId, @Kind, @TimeOfDay, @DaysOfWeek, @IntervalMinutes, @DayOfMonth, @RunOnStartup, @DelayMinutes, @TaskName, @Enabled)
            ON CONFLICT(ProfileId) DO UPDATE SET Kind=excluded.Kind, TimeOfDay=excluded.TimeOfDay, DaysOfWeek=excluded.DaysOfWeek,
                IntervalMinutes=excluded.IntervalMinutes, DayOfMonth=excluded.DayOfMonth, RunOnStartup=excluded.RunOnStartup,
                DelayMinutes=excluded.DelayMinutes, TaskName=excluded.TaskName, Enabled=excluded.Enabled;
            SELECT Id FROM Schedules WHERE ProfileId = @ProfileId;
            """,
            new
            {
                s.ProfileId,
                Kind = s.Kind.ToString(),
                TimeOfDay = s.TimeOfDay.ToString("hh\\:mm", CultureInfo.InvariantCulture),
                DaysOfWeek = (int)s.Days,
                s.IntervalMinutes,
                s.DayOfMonth,
                RunOnStartup = s.RunOnStartup ? 1 : 0,
                s.DelayMinutes,
                s.TaskName,
                Enabled = s.Enabled ? 1 : 0
            },
            cancellationToken: ct));
        // The instance passed in gets the database id and is returned itself, not a copy.
        s.Id = (int)id;
        return s;
    }

    public async Task DeleteByProfileAsync(int profileId, CancellationToken ct = default)
    {
        using var conn = await _db.OpenAsync(ct);
        await conn.ExecuteAsync(new CommandDefinition("DELETE FROM Schedules WHERE ProfileId = @profileId",
            new { profileId }, cancellationToken: ct));
    }

    /// <summary>
    /// Mirrors a Schedules row, using long for integer columns and nullable types for columns that
    /// may be NULL; ToModel narrows these to int.
    /// </summary>
    private sealed class Row
    {
        public long Id { get; set; }
        public long ProfileId { get; set; }
        public string Kind { get; set; } = "";
        public string? TimeOfDay { get; set; }
        public long? DaysOfWeek { get; set; }
        public long? IntervalMinutes { get; set; }
        public long? DayOfMonth { get; set; }
        public long RunOnStartup { get; set; }
        public long? DelayMinutes { get; set; }
        public string? TaskName { get; set; }
        public long Enabled { get; set; }
    }

    /// <summary>
    /// NULL columns fall back to 02:00, no days, a 360-minute interval, day 1 and no delay. Kind
    /// holds the enum name, so Enum.Parse throws on unknown text, and flags stored as 1/0 read as
    /// true for any nonzero value.
    /// </summary>
    private static ScheduleDefinition ToModel(Row r) => new()
    {
        Id = (int)r.Id,
        ProfileId = (int)r.ProfileId,
        Kind = Enum.Parse<ScheduleKind>(r.Kind),
        TimeOfDay = r.TimeOfDay is null ? new TimeSpan(2, 0, 0)
            : TimeSpan.ParseExact(r.TimeOfDay, "hh\\:mm", CultureInfo.InvariantCulture),
        Days = (WeekDays)(int)(r.DaysOfWeek ?? 0),
        IntervalMinutes = (int)(r.IntervalMinutes ?? 360),
        DayOfMonth = (int)(r.DayOfMonth ?? 1),
        RunOnStartup = r.RunOnStartup != 0,
        DelayMinutes = (int)(r.DelayMinutes ?? 0),
        TaskName = r.TaskName,
        Enabled = r.Enabled != 0
    };
}
