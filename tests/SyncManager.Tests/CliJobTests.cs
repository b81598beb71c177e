/*
 * Runs the CLI in-process through CliEnv and checks exit codes, printed text, source and target
 * files, the safety folder and the recorded history. One test starts the built executable as a
 * separate process instead. The exit codes checked are 0 for success, 2 for bad arguments or a
 * refused mass delete, 3 when both sides changed, 4 for an unknown profile, 5 for a busy profile
 * and 6 for a cancelled run. Each test creates its own CliEnv, so the tests share nothing.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using SyncManager.Application;
using SyncManager.Cli;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using Xunit;

namespace SyncManager.Tests;

public class CliJobTests
{
    [Theory]
    [InlineData("")]
    [InlineData("help")]
    [InlineData("-h")]
    [InlineData("/?")]
    public void Help_PrintsUsage(string arg)
    {
        using var env = new CliEnv();
        // An empty row means calling with no arguments at all, which also prints usage.
        var r = env.Run(arg.Length == 0 ? [] : [arg]);
        Assert.Equal(0, r.Code);
        Assert.Contains("Códigos de saída", r.Out);
    }

    [Fact]
    public async Task List_ShowsMethodFoldersAndSchedule()
    {
        using var env = new CliEnv();
        // Trim drops the trailing newline. With no profiles, that message is the whole output.
        Assert.Equal("Nenhum perfil salvo.", env.Run("list").Out.Trim());
        var id = env.Profile(SyncMethod.Synchronization);
        await env.Services.GetRequiredService<IScheduleRepository>().SaveAsync(new ScheduleDefinition
        { ProfileId = id, Kind = ScheduleKind.Weekly, Days = WeekDays.Monday | WeekDays.Friday, TimeOfDay = new(2, 30, 0) });

        var r = env.Run("list");
        Assert.Equal(0, r.Code);
        // Name, method, both folders and the schedule text appear on one line.
        Assert.Contains($"p  [Synchronization]  {env.Source} → {env.Target}  |  seg, sex às 02:30", r.Out);
    }

    /// <summary>
    /// The columns are the exit code and the later contents of the target's new.txt, both.txt and
    /// extra.txt, where null means absent. For example, the Refresh row expects new.txt not copied,
    /// both.txt replaced by the source text and extra.txt kept.
    /// </summary>
    [Theory]
    [InlineData(SyncMethod.MirrorSourceToTarget, 0, "new", "src", null)]
    [InlineData(SyncMethod.ReplicationAugment, 0, "new", "old", "extra")]
    [InlineData(SyncMethod.ReplicationRefresh, 0, null, "src", "extra")]
    [InlineData(SyncMethod.ReplicationUpdate, 0, "new", "src", "extra")]
    [InlineData(SyncMethod.Synchronization, 3, "new", "old", "extra")]
    public async Task Run_EachMethod_LeavesTargetAsPlanned(SyncMethod method, int code, string? newTxt, string? both, string? extra)
    {
        using var env = new CliEnv();
        var id = env.Profile(method);
        env.Write(env.Source, "new.txt", "new");
        env.Write(env.Source, "both.txt", "src");
        // The target's both.txt is an hour older, so the source copy counts as newer. For
        // Synchronization both sides differ with no recorded state, so the row expects code 3 and
        // the old text kept.
        env.Write(env.Target, "both.txt", "old", ageHours: 1);
        env.Write(env.Target, "extra.txt", "extra");

        Assert.Equal(code, env.Run("run", "--profile", "p", "--allow-mass-delete").Code);

        Assert.Equal(newTxt, CliEnv.Read(env.Target, "new.txt"));
        Assert.Equal(both, CliEnv.Read(env.Target, "both.txt"));
        Assert.Equal(extra, CliEnv.Read(env.Target, "extra.txt"));
        // A file gone from the target must sit exactly once in the safety folder, and a kept file
        // must not be there.
        Assert.Equal(extra == null ? 1 : 0, CliEnv.InSafetyFolder(env.Target, "extra.txt"));
        if (method == SyncMethod.Synchronization) Assert.Equal("extra", CliEnv.Read(env.Source, "extra.txt"));
        var history = await env.Services.GetRequiredService<IExecutionHistoryRepository>().ListAsync(10, id);
        // Exit code 3 maps to history status value 2, and the other rows map to value 0.
        Assert.Equal((ExecutionStatus)(code == 3 ? 2 : 0), Assert.Single(history).Status);
    }

    [Fact]
    public void Run_DryRun_PrintsPlanAndChangesNothing()
    {
        using var env = new CliEnv();
        env.Profile(SyncMethod.MirrorSourceToTarget);
        env.Write(env.Source, "a.txt", "a");
        env.Write(env.Target, "b.txt", "b");

        var r = env.Run("run", "--profile", "p", "--dry-run");

        Assert.Equal(0, r.Code);
        // The action is padded to a fixed width before the relative path.
        Assert.Contains("COPY             a.txt", r.Out);
        Assert.Contains("DELETE           b.txt", r.Out);
        Assert.Null(CliEnv.Read(env.Target, "a.txt"));
        Assert.Equal("b", CliEnv.Read(env.Target, "b.txt"));
    }

    [Fact]
    public void Run_MassDelete_RefusedUnlessAllowed()
    {
        using var env = new CliEnv();
        env.Profile(SyncMethod.MirrorSourceToTarget);
        env.Write(env.Source, "keep.txt", "k");
        env.Write(env.Target, "keep.txt", "k");
        env.Write(env.Target, "x.txt", "x");
        env.Write(env.Target, "y.txt", "y");

        // Deleting x.txt and y.txt is refused without the flag, and the target keeps them.
        var refused = env.Run("run", "--profile", "p");
        Assert.Equal(2, refused.Code);
        Assert.Contains("--allow-mass-delete", refused.Err);
        Assert.Equal("x", CliEnv.Read(env.Target, "x.txt"));

        Assert.Equal(0, env.Run("run", "--profile", "p", "--allow-mass-delete").Code);
        Assert.Equal(new[] { "keep.txt" }, Directory.GetFiles(env.Target).Select(Path.GetFileName));
    }

    [Fact]
    public async Task Run_TwoWay_LearnsStateAndPropagatesChanges()
    {
        using var env = new CliEnv();
        var id = env.Profile(SyncMethod.Synchronization);
        env.Write(env.Source, "a.txt", "a");
        env.Write(env.Target, "b.txt", "b");

        // The first run copies each side's file across and records state for both files. Later
        // runs use that state to tell edits from new files.
        Assert.Equal(0, env.Run("run", "--profile", "p").Code);
        Assert.Equal("b", CliEnv.Read(env.Source, "b.txt"));
        Assert.Equal(2, (await env.Services.GetRequiredService<IFileSyncStateRepository>().GetAllAsync(id)).Count);

        env.Write(env.Target, "a.txt", "edited in target");
        Assert.Equal(0, env.Run("run", "--profile", "p").Code);
        Assert.Equal("edited in target", CliEnv.Read(env.Source, "a.txt"));

        File.Delete(Path.Combine(env.Source, "b.txt"));
        // A deletion in the source carries over, and the target's copy moves to its safety folder.
        Assert.Equal(0, env.Run("run", "--profile", "p", "--allow-mass-delete").Code);
        Assert.Null(CliEnv.Read(env.Target, "b.txt"));
        Assert.Equal(1, CliEnv.InSafetyFolder(env.Target, "b.txt"));

        env.Write(env.Source, "a.txt", "source edit");
        env.Write(env.Target, "a.txt", "target edit!");
        // Both sides changed since the recorded state, so the run ends with code 3.
        Assert.Equal(3, env.Run("run", "--profile", "p").Code);
    }

    [Fact]
    public void Run_Silent_PrintsNothingAndNotifiesAsSettingsSay()
    {
        using var env = new CliEnv();
        env.Profile(SyncMethod.Synchronization);
        env.Write(env.Source, "c.txt", "one");
        env.Write(env.Target, "c.txt", "other");

        // Silent mode leaves both streams empty and notifies once at Warning level for the
        // conflict. With --no-notify no second entry is added.
        Assert.Equal((3, "", ""), env.Run("run", "--profile", "p", "--silent"));
        Assert.Equal(NotificationLevel.Warning, Assert.Single(env.Notified));
        Assert.Equal(3, env.Run("run", "--profile", "p", "--silent", "--no-notify").Code);
        Assert.Single(env.Notified);

        // The Windows Forms balloon (Xvfb here) must not change the exit code, even when it fails.
        env.Notifier = new BalloonNotifier();
        Assert.Equal((3, "", ""), env.Run("run", "--profile", "p", "--silent"));
    }

    [Theory]
    [InlineData("run --profile", "--profile exige um valor")]
    [InlineData("run --profile p --bogus", "Opção desconhecida: --bogus")]
    [InlineData("run", "Informe o perfil")]
    [InlineData("sync", "Comando desconhecido: sync")]
    public void Run_BadArguments_Exit2(string args, string message)
    {
        using var env = new CliEnv();
        // Splitting on spaces lets each row give a whole command line.
        var r = env.Run(args.Split(' '));
        Assert.Equal(2, r.Code);
        Assert.Contains(message, r.Err);
    }

    [Fact]
    public void Run_UnknownBusyOrCancelled()
    {
        using var env = new CliEnv();
        // An unknown profile name gives 4.
        Assert.Equal(4, env.Run("run", "--profile", "nope").Code);
        var id = env.Profile(SyncMethod.MirrorSourceToTarget);
        env.Write(env.Source, "a.txt", "a");
        // While the profile lock from the same provider is held, a run of that profile exits with
        // 5. The using releases the lock afterwards.
        using (env.Services.GetRequiredService<IProfileLockProvider>().TryAcquire(id))
            Assert.Equal(5, env.Run("run", "--profile", id.ToString()).Code);

        using var cts = new CancellationTokenSource();
        // Cancelling when the COMPARE START entry is logged stops the run partway, and the run
        // reports 6.
        env.Services.GetRequiredService<ILogService>().EntryWritten += e => { if (e.Event == "COMPARE START") cts.Cancel(); };
        env.Token = cts.Token;
        Assert.Equal(6, env.Run("run", "--profile", "p").Code);
    }

    [Fact]
    public void Db_Option_MigratesAndUsesThatFile()
    {
        using var env = new CliEnv();
        var db = Path.Combine(env.Root, "other.db");
        var exe = Path.Combine(AppContext.BaseDirectory, "SyncManager.Cli.exe");
        // On Unix the executable starts through mono, with its path as the first argument.
        // Elsewhere it runs directly.
        var mono = Environment.OSVersion.Platform == PlatformID.Unix;
        var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? $"\"{exe}\" " : "") + $"list --db \"{db}\"")
        { RedirectStandardOutput = true, UseShellExecute = false };
        using var p = Process.Start(info)!;
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();

        Assert.Equal(0, p.ExitCode);
        Assert.Equal("Nenhum perfil salvo.", output.Trim());
        // The CLI created and migrated a new, empty database at the given path.
        Assert.True(File.Exists(db));
    }
}
