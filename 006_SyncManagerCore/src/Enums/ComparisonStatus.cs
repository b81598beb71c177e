namespace SyncManager.Core.Enums;

/// <summary>Relationship between a source item and its target counterpart.</summary>
public enum ComparisonStatus
{
    /// <summary>
    /// The numbers are explicit, so reordering members does not change values that are already
    /// stored or compared.
    /// </summary>
    Identical = 0,
    SourceOnly = 1,
    TargetOnly = 2,
    SourceNewer = 3,
    TargetNewer = 4,
    DifferentSize = 5,
    DifferentContent = 6,
    Conflict = 7,
    Error = 8,
    Ignored = 9
}
