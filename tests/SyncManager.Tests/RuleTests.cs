/*
 * Tests the sync core's rules. SyncPlanner picks an operation from a comparison status and method.
 * DirectoryComparer passes stored FileSyncState records on, so a two-way plan can tell deletions
 * from new files. SyncPlan asks for strong confirmation past a delete ratio, and ExitCodes maps
 * execution statuses to numbers. FileSystemScanner's exclusions, filters and hidden and subfolder
 * options are checked on a real temp folder, built and deleted inside that test; every other test
 * builds its input in memory.
 */
using SyncManager.Application;
using SyncManager.Core.Comparison;
using SyncManager.Core.Enums;
using SyncManager.Core.Filtering;
using SyncManager.Core.Models;
using SyncManager.Core.Planning;
using SyncManager.Core.Scanning;
using SyncManager.Infrastructure;
using Xunit;

namespace SyncManager.Tests;

public class RuleTests
{
    /// <summary>
    /// Only status, src and rel vary; with src false the item gets null where a 1 is otherwise
    /// passed, as MassDelete uses for TargetOnly items.
    /// </summary>
    private static ComparisonItem Item(ComparisonStatus status, bool src = true, string rel = "f.txt") =>
        new(rel, "/s/" + rel, "/t/" + rel, false, src, true, src ? 1 : null, 1, null, null, status, null, false, null, null);

    [Theory]
    [InlineData(SyncMethod.MirrorSourceToTarget, ComparisonStatus.TargetNewer, SyncOperationType.Update)]
    [InlineData(SyncMethod.MirrorSourceToTarget, ComparisonStatus.Identical, SyncOperationType.Skip)]
    [InlineData(SyncMethod.ReplicationUpdate, ComparisonStatus.DifferentSize, SyncOperationType.Skip)]
    [InlineData(SyncMethod.ReplicationUpdate, ComparisonStatus.TargetNewer, SyncOperationType.Skip)]
    [InlineData(SyncMethod.MirrorSourceToTarget, ComparisonStatus.Error, SyncOperationType.Skip)]
    public void Planner_OneWayMethods(SyncMethod method, ComparisonStatus status, SyncOperationType expected)
    {
        // Mirror updates a TargetNewer file, ReplicationUpdate skips both DifferentSize and
        // TargetNewer, and an Error status is skipped; the target stays the written side even for
        // Skip.
        var op = new SyncPlanner().PlanItem(Item(status), new SyncProfile { Method = method });
        Assert.Equal(expected, op.Type);
        Assert.Equal(FileSide.Target, op.To);
    }

    [Fact]
    public async Task Comparer_SetsSyncStateSoTwoWayLearns()
    {
        // One UTC time for every entry and state, so only sizes tell changes apart.
        var time = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        FileEntry File(string rel, long size) => new(rel, "/s/" + rel, false, size, time, FileAttributes.Normal);
        // Each state records a size of 5 on both sides as of the last run; keys ignore case.
        var states = new Dictionary<string, FileSyncState>(StringComparer.OrdinalIgnoreCase)
        {
            ["kept.txt"] = new(1, "kept.txt", false, 5, 5, time, time, null, null, DateTimeOffset.UtcNow),
            ["both.txt"] = new(1, "both.txt", false, 5, 5, time, time, null, null, DateTimeOffset.UtcNow),
            ["edited.txt"] = new(1, "edited.txt", false, 5, 5, time, time, null, null, DateTimeOffset.UtcNow),
        };
        var scan = (params FileEntry[] e) => new ScanResult("/r", e, [], 0);
        // Source holds kept.txt still at 5, new.txt with no state, and both.txt and edited.txt
        // grown to 9; the target holds both.txt at 5 and "t" as a folder with in.txt, while
        // kept.txt and edited.txt are missing there.
        var result = await new DirectoryComparer(new FileComparer(new PhysicalFileSystem())).CompareAsync(
            scan(File("kept.txt", 5), File("new.txt", 1), File("both.txt", 9), File("edited.txt", 9), File("t", 1)),
            scan(File("both.txt", 5), File("t", 0) with { IsDirectory = true }, File(Path.Combine("t", "in.txt"), 1)),
            new CompareOptions("/s", "/t", TimeSpan.FromSeconds(2), false), null, CancellationToken.None, states);

        var plan = new SyncPlanner().Build(result, new SyncProfile { Method = SyncMethod.Synchronization }, states.Count);
        var ops = plan.Operations.ToDictionary(o => o.RelativePath, o => (o.Type, o.To));
        // kept.txt was known last run and is unchanged in the source, so its absence from the
        // target is a deletion carried back to the source.
        Assert.Equal((SyncOperationType.Delete, FileSide.Source), ops["kept.txt"]);
        // new.txt has no stored state, so it is new and is copied.
        Assert.Equal((SyncOperationType.Copy, FileSide.Target), ops["new.txt"]);
        // both.txt changed only in the source (9 against the stored 5, target still 5), so the
        // target is updated.
        Assert.Equal((SyncOperationType.Update, FileSide.Target), ops["both.txt"]);
        // Deleted in the target but edited in the source since the last run: nothing is lost.
        Assert.Equal(SyncOperationType.Conflict, ops["edited.txt"].Type);
        // A file on one side and a folder on the other: the folder's contents are left alone.
        Assert.Equal(SyncOperationType.Skip, ops[Path.Combine("t", "in.txt")].Type);
    }

    [Theory]
    [InlineData(50, 0.5, false)]
    [InlineData(51, 0.5, true)]
    [InlineData(0, 0.0, false)]
    public void MassDelete_NeedsRatioAboveThreshold(int deletes, double threshold, bool expected)
    {
        // Each op deletes a TargetOnly item; with 100 passed as the total, 50 deletes give 0.5,
        // not above 0.5, while 51 give 0.51, above it; 0 deletes with threshold 0 also stay false.
        var ops = Enumerable.Range(0, deletes).Select(i => new SyncOperation(SyncOperationType.Delete, Item(ComparisonStatus.TargetOnly, false, rel: i + ".txt"), "", "", 0, "")).ToList();
        var plan = new SyncPlan(SyncMethod.MirrorSourceToTarget, "/s", "/t", ops, 100, threshold, null, []);
        Assert.Equal(expected, plan.RequiresStrongConfirmation);
    }

    [Theory]
    [InlineData(ExecutionStatus.Success, 0)]
    [InlineData(ExecutionStatus.SuccessWithWarnings, 1)]
    [InlineData(ExecutionStatus.Failed, 2)]
    [InlineData(ExecutionStatus.ConflictsUnresolved, 3)]
    [InlineData(ExecutionStatus.Cancelled, 6)]
    public void ExitCodes_FollowUsage(ExecutionStatus status, int code) => Assert.Equal(code, (int)ExitCodes.From(status));

    [Fact]
    public async Task Scanner_AppliesExclusionsFiltersAndHiddenRules()
    {
        var root = Path.Combine(Path.GetTempPath(), "smscan-" + Guid.NewGuid().ToString("N"));
        // Two .SyncBackup folders, one at the root and one inside sub, each with a file.
        foreach (var dir in new[] { ".SyncBackup", "sub/.SyncBackup", "sub/deep" }) Directory.CreateDirectory(Path.Combine(root, dir));
        foreach (var f in new[] { "a.txt", "skip.tmp", ".hidden", ".SyncBackup/old.txt", "sub/.SyncBackup/x.txt", "sub/deep/b.txt" })
            System.IO.File.WriteAllText(Path.Combine(root, f), f);
        System.IO.File.SetAttributes(Path.Combine(root, ".hidden"), FileAttributes.Hidden);
        try
        {
            var scanner = new FileSystemScanner(new PhysicalFileSystem());
            var options = new ScanOptions(true, true, false, new PathFilter(["*.tmp"]), [".SyncBackup"]);
            var result = await scanner.ScanAsync(root, options, null, CancellationToken.None);

            // The root .SyncBackup and its file are gone, but sub/.SyncBackup stays, and skip.tmp
            // is dropped by the *.tmp filter.
            var expected = new[] { ".hidden", "a.txt", "sub", "sub/.SyncBackup", "sub/.SyncBackup/x.txt", "sub/deep", "sub/deep/b.txt" }
                .Select(p => p.Replace('/', Path.DirectorySeparatorChar)).OrderBy(p => p);
            Assert.Equal(expected, result.Entries.Select(e => e.RelativePath).OrderBy(p => p));
            // Only skip.tmp is counted as filtered; the excluded folder and its file are not.
            Assert.Equal(1, result.FilteredCount);
            Assert.DoesNotContain(".hidden", (await scanner.ScanAsync(root, options with { IncludeHidden = false }, null, default)).Entries.Select(e => e.RelativePath));
            // Without subfolders only top-level files remain; the folder "sub" itself is not
            // listed either.
            Assert.Equal(new[] { ".hidden", "a.txt" }, (await scanner.ScanAsync(root, options with { IncludeSubfolders = false }, null, default)).Entries.Select(e => e.RelativePath).OrderBy(p => p));
            // A root that does not exist must fail with ScanFailedException rather than return an
            // empty result.
            await Assert.ThrowsAsync<ScanFailedException>(() => scanner.ScanAsync(Path.Combine(root, "missing"), options, null, default));
        }
        finally { Directory.Delete(root, true); }
    }
}
