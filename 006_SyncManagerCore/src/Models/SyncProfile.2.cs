using SyncManager.Core.Enums;
using System.Collections.Generic;

namespace SyncManager.Core.Models;

/// <summary>A saved, named local folder-to-folder synchronization plan.</summary>
public sealed class SyncProfile
{
    /// <summary>
    /// The int key used by IProfileRepository and IScheduleRepository.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Empty by default. IProfileRepository.NameExistsAsync checks uniqueness.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }

    /// <summary>
    /// Both paths start out empty. Built-in test profiles (IsBuiltInTest) are not required to
    /// supply user paths.
    /// </summary>
    public string SourcePath { get; set; } = string.Empty;
    public string TargetPath { get; set; } = string.Empty;

    /// <summary>
    /// Only Synchronization and MirrorSourceToTarget consult DeleteStrategy, as stated in
    /// SyncPlanMethodUi.UsesDeleteStrategy.
    /// </summary>
    public SyncMethod Method { get; set; } = SyncMethod.Synchronization;
    /// <summary>
    /// RecycleBin is the default even though Permanent is the enum's 0 value.
    /// </summary>
    public DeleteStrategy DeleteStrategy { get; set; } = DeleteStrategy.RecycleBin;

    /// <summary>
    /// On by default, so a new profile covers the whole tree.
    /// </summary>
    public bool IncludeSubfolders { get; set; } = true;

    /// <summary>Compare modification dates when decisions are otherwise ambiguous.</summary>
    public bool UseDateComparison { get; set; } = true;

    /// <summary>Verify by content hash when size/date agree (slower, for critical files).</summary>
    public bool UseContentVerification { get; set; } = false;

    /// <summary>Glob patterns matched against file name / relative path, e.g. <c>*.tmp</c>, <c>bin/*</c>.</summary>
    public List<string> ExcludePatterns { get; set; } = new();

    /// <summary>Mirror target hidden/system flags to match the source where writable.</summary>
    public bool SyncHiddenSystemAttributes { get; set; } = true;

    /// <summary>
    /// True for built-in test/demo profiles that must not require user-provided paths.
    /// </summary>
    public bool IsBuiltInTest { get; set; }

    /// <summary>
    /// Monotonic counter for optimistic concurrency checks.
    /// </summary>
    public int RevisionNumber { get; set; }

    /// <summary>
    /// Per-relative-path content markers from the last successful sync run.
    /// </summary>
    public Dictionary<string, string> LastSyncStateMarkers { get; set; } = new();
}
