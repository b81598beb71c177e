namespace SyncManager.Core.Models;

/// <summary>Which side of a comparison an item belongs to.</summary>
public enum FileSide
{
    /// <summary>
    /// Source is 0.
    /// </summary>
    Source = 0,
    Target = 1
}
