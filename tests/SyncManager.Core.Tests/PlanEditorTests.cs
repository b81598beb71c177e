using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Core.Planning;
using Xunit;

namespace SyncManager.Core.Tests;

// PlanEditor sobre planos do SyncPlanner (sincronização bidirecional), como a tela de comparação o usa.
public class PlanEditorTests
{
    private static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);

    private static ComparisonItem Item(string rel, ComparisonStatus status, bool src = true, bool tgt = true,
        bool dir = false, long? srcSize = 10, long? tgtSize = 20, DateTime? srcTime = null, DateTime? tgtTime = null) =>
        new(rel, @"C:\S\" + rel, @"D:\T\" + rel, dir, src, tgt, src ? srcSize : null, tgt ? tgtSize : null,
            src ? srcTime ?? T0 : null, tgt ? tgtTime ?? T0 : null, status);

    private static SyncPlan Plan(params ComparisonItem[] items)
    {
        var profile = new SyncProfile { Method = SyncMethod.Synchronization };
        var planner = new SyncPlanner();
        return new SyncPlan(SyncMethod.Synchronization, @"C:\S", @"D:\T",
            items.Select(i => planner.PlanItem(i, profile)).ToList(), items.Length, 0.5, null, []);
    }

    [Fact]
    public void RemoveFromPlan_turns_the_paths_into_one_skip_each()
    {
        var plan = Plan(Item("a.txt", ComparisonStatus.SourceOnly, tgt: false), Item("b.txt", ComparisonStatus.SourceOnly, tgt: false));

        var edited = PlanEditor.RemoveFromPlan(plan, ["A.TXT"], "fora");

        Assert.Equal(1, edited.CopyCount);
        Assert.Equal(1, edited.SkipCount);
        Assert.Equal("fora", edited.Operations.Single(o => o.RelativePath == "a.txt").Reason);
    }

    [Fact]
    public void ResolveConflicts_follows_the_choice_and_keeps_file_folder_conflicts()
    {
        var both = Item("c.txt", ComparisonStatus.Conflict, tgtTime: T0.AddHours(1));
        var deletedAtTarget = Item("d.txt", ComparisonStatus.Conflict, tgt: false);
        var typeConflict = Item("e", ComparisonStatus.Conflict, tgtSize: null, dir: false);
        var plan = Plan(both, deletedAtTarget, typeConflict, Item("f.txt", ComparisonStatus.SourceOnly, tgt: false));
        string[] all = ["c.txt", "d.txt", "e", "f.txt"];

        var source = PlanEditor.ResolveConflicts(plan, all, ConflictResolution.KeepSource, T0);
        Assert.Equal((SyncOperationType.Update, FileSide.Target), Single(source, "c.txt"));
        Assert.Equal((SyncOperationType.Copy, FileSide.Target), Single(source, "d.txt"));
        Assert.Equal((SyncOperationType.Conflict, FileSide.Target), Single(source, "e"));
        Assert.Equal((SyncOperationType.Copy, FileSide.Target), Single(source, "f.txt"));

        var target = PlanEditor.ResolveConflicts(plan, all, ConflictResolution.KeepTarget, T0);
        Assert.Equal((SyncOperationType.Update, FileSide.Source), Single(target, "c.txt"));
        Assert.Equal((SyncOperationType.Delete, FileSide.Source), Single(target, "d.txt"));

        var skip = PlanEditor.ResolveConflicts(plan, all, ConflictResolution.Skip, T0);
        Assert.Equal(0, skip.ConflictCount);
        Assert.Equal(3, skip.SkipCount);

        var keepBoth = PlanEditor.ResolveConflicts(plan, ["c.txt"], ConflictResolution.KeepBoth, T0).Operations.Where(o => o.RelativePath == "c.txt").ToList();
        Assert.Equal(3, keepBoth.Count);
        Assert.All(keepBoth.Take(2), o => Assert.EndsWith(@"c (Target 2026-01-01 100000).txt", o.TargetPath));
        Assert.Equal([@"D:\T\c.txt", @"D:\T\c.txt", @"C:\S\c.txt"], keepBoth.Select(o => o.SourcePath));
        Assert.Equal(1, keepBoth[2].Stage);
    }

    [Fact]
    public void CopyItems_copies_or_overwrites_and_lists_what_does_not_apply()
    {
        var items = new[]
        {
            Item("new.txt", ComparisonStatus.SourceOnly, tgt: false),
            Item("older.txt", ComparisonStatus.TargetNewer, tgtTime: T0.AddHours(1)),
            Item("same.txt", ComparisonStatus.Identical),
            Item("only-target.txt", ComparisonStatus.TargetOnly, src: false),
            Item("e", ComparisonStatus.Conflict, tgtSize: null),
        };

        var result = PlanEditor.CopyItems(Plan(items), items, FileSide.Source);

        Assert.Equal(1, result.Plan.CopyCount);
        Assert.Equal(1, result.Plan.UpdateCount);
        Assert.Equal(1, result.Overwrites);
        Assert.Equal(1, result.OverwritesNewer);
        Assert.Equal(3, result.NotApplicable.Count);
        Assert.All(result.Plan.Operations, o => Assert.Equal(FileSide.Target, o.To));
    }

    [Fact]
    public void DeleteItems_deletes_on_the_chosen_sides_only_where_the_item_exists()
    {
        var items = new[] { Item("a.txt", ComparisonStatus.DifferentSize), Item("b.txt", ComparisonStatus.TargetOnly, src: false) };

        var result = PlanEditor.DeleteItems(Plan(items), items, fromSource: true, fromTarget: false);

        var op = Assert.Single(result.Plan.Operations);
        Assert.Equal((SyncOperationType.Delete, FileSide.Source, @"C:\S\a.txt"), (op.Type, op.To, op.TargetPath));
        Assert.Equal("b.txt", Assert.Single(result.NotApplicable).Split(' ')[0]);
        Assert.Equal(3, PlanEditor.DeleteItems(Plan(items), items, true, true).Plan.DeleteCount);
    }

    private static (SyncOperationType, FileSide) Single(SyncPlan plan, string path)
    {
        var op = Assert.Single(plan.Operations, o => o.RelativePath == path);
        return (op.Type, op.To);
    }
}
