/*
 * Builds the sync engine in a fresh service provider over a temporary folder and migrated
 * database. The tests then drive the resolved ISchedulerService through apply, info, run-now and
 * remove calls, and parse the output of TaskSchedulerService.BuildTaskXml directly. Each test gets
 * its own instance, so each has its own root, database and provider. Dispose removes every
 * registered task before it disposes the provider, releases database file locks and deletes the
 * folder. The run-now test also starts the CLI under mono and reads the task's result back through
 * GetInfoAsync.
 */
using System.Diagnostics;
using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Infrastructure;
using SyncManager.Persistence;
using Xunit;

namespace SyncManager.Infrastructure.Tests;

/// <summary>The scheduler as AddSyncManagerEngine registers it, on the Task Scheduler stand-in.</summary>
public sealed class SchedulerTests : IDisposable
{
    /// <summary>
    /// A GUID per instance means no two tests share a database or the src and dst folders.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "smsched-" + Guid.NewGuid().ToString("N"));
    private readonly ServiceProvider _services;
    private readonly ISchedulerService _scheduler;

    public SchedulerTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "src"));
        Directory.CreateDirectory(Path.Combine(_root, "dst"));
        // The database file and log folder both live under the root, so the recursive delete in
        // Dispose removes them.
        _services = new ServiceCollection().AddSyncManagerEngine(Path.Combine(_root, "t.db"), Path.Combine(_root, "logs")).BuildServiceProvider();
        // The database is migrated before any repository or the scheduler is used, because the
        // profile and schedule saves need the schema.
        _services.GetRequiredService<Database>().MigrateAsync().GetAwaiter().GetResult();
        _scheduler = _services.GetRequiredService<ISchedulerService>();
    }

    /// <summary>
    /// Saves a mirror profile over the temp src and dst folders and returns the saved instance.
    /// Task names and GetInfoAsync key on the id that the repository assigns.
    /// </summary>
    private SyncProfile Profile(string name = "p") => _services.GetRequiredService<IProfileRepository>().SaveAsync(new SyncProfile
    { Name = name, SourcePath = Path.Combine(_root, "src"), TargetPath = Path.Combine(_root, "dst"), Method = SyncMethod.MirrorSourceToTarget }).GetAwaiter().GetResult();

    /// <summary>
    /// The fields are fixed so the trigger XML is predictable: 02:30, Monday and Friday, 90
    /// minutes, and DayOfMonth 0, which the Monthly row expects written as Day=Last. Only the kind,
    /// the logon flag and its delay vary.
    /// </summary>
    private static ScheduleDefinition Schedule(ScheduleKind kind, bool logon = false, int delay = 0) => new()
    { Kind = kind, TimeOfDay = new(2, 30, 0), Days = WeekDays.Monday | WeekDays.Friday, IntervalMinutes = 90, DayOfMonth = 0, RunOnStartup = logon, DelayMinutes = delay };

    /// <summary>
    /// Fixes profile id 7, the CLI path, the user and the creation moment, so the XML depends only
    /// on the schedule and the optional database path.
    /// </summary>
    private static XElement TaskXml(ScheduleDefinition schedule, string? db = null) => XElement.Parse(TaskSchedulerService.BuildTaskXml(
        new SyncProfile { Id = 7, Name = "p", SourcePath = "/a", TargetPath = "/b" }, schedule,
        new TaskSchedulerOptions("/opt/sm/SyncManager.Cli.exe", DatabasePath: db), "user", new DateTime(2026, 12, 14, 10, 17, 42)));

    /// <summary>
    /// Flattens an element to name=value pairs of its leaf descendants in document order. An empty
    /// element such as Monday gives "Monday=", and containers contribute only their leaves.
    /// </summary>
    private static string Leaves(XElement e) => string.Join(",", e.Descendants().Where(d => !d.HasElements).Select(d => d.Name.LocalName + "=" + d.Value));

    /// <summary>
    /// EveryHours at 90 minutes becomes Interval PT1H30M and starts at the creation time with
    /// seconds dropped, so 10:17:42 becomes 10:17:00. Calendar triggers start at 02:30, and a logon
    /// delay of 1440 minutes renders as P1D.
    /// </summary>
    [Theory]
    [InlineData(ScheduleKind.Daily, false, 0, "CalendarTrigger:StartBoundary=2026-12-14T02:30:00,Enabled=true,DaysInterval=1")]
    [InlineData(ScheduleKind.Weekly, false, 0, "CalendarTrigger:StartBoundary=2026-12-14T02:30:00,Enabled=true,Monday=,Friday=,WeeksInterval=1")]
    [InlineData(ScheduleKind.EveryHours, false, 0, "TimeTrigger:Interval=PT1H30M,StopAtDurationEnd=false,StartBoundary=2026-12-14T10:17:00,Enabled=true")]
    [InlineData(ScheduleKind.Monthly, true, 0, "CalendarTrigger:StartBoundary=2026-12-14T02:30:00,Enabled=true,Day=Last,January=,February=,March=,April=,May=,June=,July=,August=,September=,October=,November=,December=|LogonTrigger:Enabled=true,UserId=user")]
    [InlineData(ScheduleKind.None, true, 1440, "LogonTrigger:Enabled=true,UserId=user,Delay=P1D")]
    public void BuildTaskXml_WritesTheTriggersOfEachKind(ScheduleKind kind, bool logon, int delay, string expected)
    {
        // Triggers is matched by local name, so the task XML namespace does not matter. Single
        // also requires exactly one such element.
        var triggers = TaskXml(Schedule(kind, logon, delay)).Elements().Single(e => e.Name.LocalName == "Triggers");
        // Each trigger becomes Name:leaves and the triggers are joined with "|", so the Monthly
        // row checks both triggers and their order.
        Assert.Equal(expected, string.Join("|", triggers.Elements().Select(t => t.Name.LocalName + ":" + Leaves(t))));
    }

    /// <summary>
    /// Without a database path the arguments end at --silent. A path adds --db with the path
    /// quoted. The working directory is the CLI's folder.
    /// </summary>
    [Theory]
    [InlineData(null, "Command=/opt/sm/SyncManager.Cli.exe,Arguments=run --profile 7 --silent,WorkingDirectory=/opt/sm")]
    [InlineData("/data/x.db", "Command=/opt/sm/SyncManager.Cli.exe,Arguments=run --profile 7 --silent --db \"/data/x.db\",WorkingDirectory=/opt/sm")]
    public void BuildTaskXml_ActionRunsTheCli_WithDbOnlyForAnotherDatabase(string? db, string expected) =>
        Assert.Equal(expected, Leaves(TaskXml(Schedule(ScheduleKind.Daily), db).Elements().Single(e => e.Name.LocalName == "Actions")));

    /// <summary>
    /// A weekly schedule with no days is rejected inside BuildTaskXml before any XML exists to
    /// parse.
    /// </summary>
    [Fact]
    public void BuildTaskXml_RefusesAnInvalidSchedule() =>
        Assert.Throws<ArgumentException>(() => TaskXml(new ScheduleDefinition { Kind = ScheduleKind.Weekly, Days = WeekDays.None }));

    /// <summary>
    /// withinDays is the upper bound for NextRun: 1 for daily, 7 for weekly, 90/1440 of a day for
    /// 90 minutes, and 31 for monthly. A zero means no next run is expected: None has only a logon
    /// trigger, and the Daily row is disabled.
    /// </summary>
    [Theory]
    [InlineData(ScheduleKind.Daily, true, 1.0)]
    [InlineData(ScheduleKind.Weekly, true, 7.0)]
    [InlineData(ScheduleKind.EveryHours, true, 90 / 1440.0)]
    [InlineData(ScheduleKind.Monthly, true, 31.0)]
    [InlineData(ScheduleKind.None, true, 0.0)]
    [InlineData(ScheduleKind.Daily, false, 0.0)]
    public async Task Apply_EachKind_RegistersTaskAndGetInfoReportsStateAndNextRun(ScheduleKind kind, bool enabled, double withinDays)
    {
        var profile = Profile();
        // Only the None kind gets the logon trigger, so that kind still has a trigger to register.
        var schedule = Schedule(kind, logon: kind == ScheduleKind.None, delay: 5);
        schedule.Enabled = enabled;
        // Captured before applying, so it serves as the lower bound of the NextRun range.
        var now = DateTimeOffset.Now;

        // The task name is the fixed folder path followed by the profile id.
        Assert.Equal(@"\SyncManager\Profile_" + profile.Id, await _scheduler.ApplyAsync(profile, schedule));

        var info = await _scheduler.GetInfoAsync(profile.Id);
        // A task that was just registered has never run, so LastRun is null. The state text
        // follows the enabled flag.
        Assert.Equal((true, enabled, enabled ? "Pronta" : "Desativada", (DateTimeOffset?)null), (info.Exists, info.Enabled, info.State, info.LastRun));
        if (withinDays == 0) Assert.Null(info.NextRun);
        else Assert.InRange(info.NextRun!.Value, now, now.AddDays(withinDays));
    }

    [Fact]
    public async Task RunNow_RunsTheCli_WhoseRunShowsInTheHistory_AndListShowsTheSchedule()
    {
        File.WriteAllText(Path.Combine(_root, "src", "a.txt"), "a");
        var profile = Profile();
        var schedule = Schedule(ScheduleKind.Weekly, logon: true, delay: 5);
        // The schedule is linked to the profile and saved with its task name so the CLI list
        // command in a separate process can describe it.
        schedule.ProfileId = profile.Id;
        schedule.TaskName = await _scheduler.ApplyAsync(profile, schedule);
        await _services.GetRequiredService<IScheduleRepository>().SaveAsync(schedule);

        await _scheduler.RunNowAsync(profile.Id);

        var history = _services.GetRequiredService<IExecutionHistoryRepository>();
        var info = await _scheduler.GetInfoAsync(profile.Id);
        // Polls GetInfoAsync every 250 ms for up to 120 seconds until LastResult is 0, since the
        // outcome is read back through task info.
        for (var wait = Stopwatch.StartNew(); wait.Elapsed.TotalSeconds < 120 && info.LastResult != 0; await Task.Delay(250))
            info = await _scheduler.GetInfoAsync(profile.Id);
        Assert.Equal((0, "Pronta"), (info.LastResult, info.State));
        Assert.NotNull(info.LastRun);
        // The shared database records exactly one successful run, and the copied file shows that
        // the mirror actually ran.
        Assert.Equal(ExecutionStatus.Success, Assert.Single(await history.ListAsync(10, profile.Id)).Status);
        Assert.Equal("a", File.ReadAllText(Path.Combine(_root, "dst", "a.txt")));

        // The CLI runs under mono against the same database file. Its list output must render the
        // weekly days and time plus the logon trigger with its 5-minute delay.
        var list = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, ServiceRegistration.CliFileName)}\" list --db \"{Path.Combine(_root, "t.db")}\"")
        { UseShellExecute = false, RedirectStandardOutput = true })!;
        Assert.Contains("seg, sex às 02:30 + Ao entrar no Windows (após 5 min)", list.StandardOutput.ReadToEnd());
    }

    [Fact]
    public async Task Remove_DeletesTheProfilesTask_AndIgnoresAMissingOne()
    {
        var (kept, removed) = (Profile("a"), Profile("b"));
        await _scheduler.ApplyAsync(kept, Schedule(ScheduleKind.Daily));
        await _scheduler.ApplyAsync(removed, Schedule(ScheduleKind.Daily));

        await _scheduler.RemoveAsync(removed.Id);
        // Removing the same profile a second time must not throw when the task is already gone.
        await _scheduler.RemoveAsync(removed.Id);

        Assert.False((await _scheduler.GetInfoAsync(removed.Id)).Exists);
        Assert.True((await _scheduler.GetInfoAsync(kept.Id)).Exists);
    }

    [Fact]
    public async Task RemoveAll_DeletesEveryTaskAndTheFolder()
    {
        var (a, b) = (Profile("a"), Profile("b"));
        await _scheduler.ApplyAsync(a, Schedule(ScheduleKind.Daily));
        await _scheduler.ApplyAsync(b, Schedule(ScheduleKind.EveryHours));

        // RemoveAllAsync is not part of ISchedulerService, hence the cast. The second call checks
        // that an already deleted folder is tolerated.
        await ((TaskSchedulerService)_scheduler).RemoveAllAsync();
        await ((TaskSchedulerService)_scheduler).RemoveAllAsync();

        // After removal, GetInfoAsync returns a value equal to ScheduledTaskInfo.Missing.
        Assert.Equal(ScheduledTaskInfo.Missing, await _scheduler.GetInfoAsync(a.Id));
        Assert.Equal(ScheduledTaskInfo.Missing, await _scheduler.GetInfoAsync(b.Id));
    }

    public void Dispose()
    {
        ((TaskSchedulerService)_scheduler).RemoveAllAsync().GetAwaiter().GetResult();
        // Tasks are removed while the provider is still alive. Only then is the provider disposed
        // and the file locks released, so the directory delete can succeed.
        _services.Dispose();
        Database.ReleaseFileLocks();
        // An IOException during cleanup is swallowed so that it never fails a test.
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }
}
