/*
 * Gives CLI tests a throwaway environment: a GUID-named root with src and dst folders, a migrated
 * database and the engine services registered. Helpers save profiles, write and read files, count
 * safety-folder copies, and run CliApp in-process with stdout and stderr captured. The environment
 * is also its own notification service and records each level it receives, unless Notifier is set.
 * Dispose disposes the provider, releases database file locks and deletes the root.
 */
using Microsoft.Extensions.DependencyInjection;
using SyncManager.Application;
using SyncManager.Cli;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Infrastructure;
using SyncManager.Persistence;

namespace SyncManager.Tests;

/// <summary>Temporary database and folders with the engine registered the way the CLI registers it.</summary>
public sealed class CliEnv : IDisposable, INotificationService
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "smtest-" + Guid.NewGuid().ToString("N"));
    public readonly ServiceProvider Services;
    /// <summary>
    /// Levels passed to Notify, in call order. Tests count the entries to see whether a run
    /// notified.
    /// </summary>
    public readonly List<NotificationLevel> Notified = new();
    /// <summary>
    /// When set, Run hands this to CliApp instead of the environment itself.
    /// </summary>
    public INotificationService? Notifier;
    /// <summary>
    /// Passed to every run. The default token never cancels until a test assigns another.
    /// </summary>
    public CancellationToken Token;

    public CliEnv()
    {
        // Root is set by its initializer before this body runs, so Source and Target already
        // resolve.
        Directory.CreateDirectory(Source);
        Directory.CreateDirectory(Target);
        Services = new ServiceCollection().AddSyncManagerEngine(Path.Combine(Root, "t.db"), Path.Combine(Root, "logs")).BuildServiceProvider();
        Services.GetRequiredService<Database>().MigrateAsync().GetAwaiter().GetResult();
    }

    public string Source => Path.Combine(Root, "src");
    public string Target => Path.Combine(Root, "dst");

    /// <summary>
    /// Every profile points at the same Source and Target. Only the assigned id is returned.
    /// </summary>
    public int Profile(SyncMethod method, string name = "p") =>
        Services.GetRequiredService<IProfileRepository>()
            .SaveAsync(new SyncProfile { Name = name, SourcePath = Source, TargetPath = Target, Method = method }).GetAwaiter().GetResult().Id;

    public (int Code, string Out, string Err) Run(params string[] args)
    {
        var stdout = new StringWriter();
        var stderr = new StringWriter();
        // Blocks on the async run and returns the exit code with both captured streams, so a test
        // can compare all three as one tuple.
        var code = new CliApp(Services, stdout, stderr, Notifier ?? this).RunAsync(args, Token).GetAwaiter().GetResult();
        return (code, stdout.ToString(), stderr.ToString());
    }

    public void Write(string dir, string rel, string text, double ageHours = 0)
    {
        var path = Path.Combine(dir, rel);
        File.WriteAllText(path, text);
        // ageHours backdates the write time. A value of 1 makes the file an hour older than one
        // written with 0, which decides which side counts as newer.
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddHours(-ageHours));
    }

    /// <summary>
    /// Returns null for a missing file, so tests assert absence with the same call.
    /// </summary>
    public static string? Read(string dir, string rel) => File.Exists(Path.Combine(dir, rel)) ? File.ReadAllText(Path.Combine(dir, rel)) : null;

    /// <summary>
    /// Counts files with that name anywhere under the root's .SyncBackup folder, or returns 0 when
    /// that folder does not exist.
    /// </summary>
    public static int InSafetyFolder(string root, string name) =>
        Directory.Exists(Path.Combine(root, ".SyncBackup")) ? Directory.GetFiles(Path.Combine(root, ".SyncBackup"), name, SearchOption.AllDirectories).Length : 0;

    public void Notify(string title, string message, NotificationLevel level) => Notified.Add(level);

    public void Dispose()
    {
        Services.Dispose();
        Database.ReleaseFileLocks();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
