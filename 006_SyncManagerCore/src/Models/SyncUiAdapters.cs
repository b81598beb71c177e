/*
 * Supplies the text that screens show for each SyncMethod. SyncMethodChoices.All holds the label
 * and short label of each method. SyncPlanMethodUi looks a method up there with FirstOrDefault and
 * falls back to the enum name when no entry matches. It also keeps its own switch of longer hints,
 * which returns an empty string for any other value. Editing one entry in All therefore changes
 * that method's labels everywhere they are looked up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>Shared metadata for the profile editor's synchronization method choices.</summary>
public static class SyncMethodChoices
{
    /// <summary>
    /// One summary for the whole method picker, separate from the per-method text in MethodHint; as
    /// a compile-time constant, it is copied into callers in other assemblies, which keep the old
    /// text until rebuilt.
    /// </summary>
    public const string PrimaryHintText =
        "Synchronization mirrors both folders. Mirror copies only from source to target. "
        + "Replication options copy missing files, refresh changed files from source, or avoid changing target.";

    /// <summary>
    /// Lookups take the first match, so a second entry for the same Method would never be found. A
    /// method with no entry shows its enum name instead, and an undefined value cast from 7 shows
    /// as "7".
    /// </summary>
    public static readonly IReadOnlyList<SyncMethodChoice> All =
    [
        new(
            Method: SyncMethod.Synchronization,
            Label: "Synchronization",
            ShortLabel: "Mirror both ways"),
        new(
            Method: SyncMethod.MirrorSourceToTarget,
            Label: "Source to Target mirror",
            ShortLabel: "Source wins"),
        new(
            Method: SyncMethod.ReplicationAugment,
            Label: "Missing-target copy",
            ShortLabel: "Add missing only"),
        new(
            Method: SyncMethod.ReplicationRefresh,
            Label: "Target refresh",
            ShortLabel: "Refresh copies from source"),
        new(
            Method: SyncMethod.ReplicationUpdate,
            Label: "Safe unidirectional update",
            ShortLabel: "No target changes"),
    ];
}

/// <summary>
/// Sync-method labels, hints, and delete-strategy visibility shared by the
/// user-facing surfaces.
/// </summary>
public static class SyncPlanMethodUi
{
    /// <summary>
    /// True only for Synchronization and MirrorSourceToTarget, the two methods whose hints mention
    /// the selected delete strategy; the three Replication methods and any undefined value give
    /// false.
    /// </summary>
    public static bool UsesDeleteStrategy(SyncMethod method)
        => method is SyncMethod.Synchronization or SyncMethod.MirrorSourceToTarget;

    /// <summary>Short label for a method.</summary>
    public static string ShortMethodLabel(SyncMethod method)
        => SyncMethodChoices.All.FirstOrDefault(c => c.Method == method)?.ShortLabel
           ?? method.ToString();

    /// <summary>Human-readable method name for execution summaries.</summary>
    public static string FullMethodLabel(SyncMethod method)
        => SyncMethodChoices.All.FirstOrDefault(c => c.Method == method)?.Label
           ?? method.ToString();

    /// <summary>
    /// Plain-language description of what each method means.
    /// </summary>
    public static string MethodHint(SyncMethod method) => method switch
    {
        SyncMethod.Synchronization =>
            "Synchronization mirrors both folders: changed files follow the newer version, "
            + "and orphan files use the selected delete strategy.",
        SyncMethod.MirrorSourceToTarget =>
            "Mirror copies only from source to target. Extra target files are deleted with the selected strategy.",
        SyncMethod.ReplicationAugment =>
            "Missing-target copy only adds files found in source but absent from target. It never deletes or overwrites target files.",
        SyncMethod.ReplicationRefresh =>
            "Refresh copies changed, missing, or zero-byte target files; returns every target file to its last safety baseline when available; never deletes target.",
        SyncMethod.ReplicationUpdate =>
            "Safe unidirectional update uses target as a baseline, brings missing source files into target, "
            + "and leaves existing target files unchanged.",
        _ => string.Empty,
    };
}

/// <summary>One dropdown entry for sync method selection in the profile editor.</summary>
public sealed record SyncMethodChoice(
    SyncMethod Method,
    string Label,
    string ShortLabel);
