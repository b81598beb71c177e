/*
 * Wraps one comparison run: both roots, the examined items, per-side entry counts and stale
 * baseline paths, with item totals per status tallied once in the constructor so later lookups are
 * array reads.
 */
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>Everything the scanner discovered, plus per-status totals for the summary view.</summary>
public sealed class ComparisonResult
{
    /// <summary>
    /// One slot per ComparisonStatus value, indexed by the value cast to int, so every status must
    /// fall between zero and the member count minus one.
    /// </summary>
    private readonly int[] _counts = new int[Enum.GetValues<ComparisonStatus>().Length];

    public ComparisonResult(string sourceRoot, string targetRoot, IReadOnlyList<ComparisonItem> items, int sourceEntryCount, int targetEntryCount, IReadOnlyList<string>? staleStatePaths = null)
    {
        StaleStatePaths = staleStatePaths ?? Array.Empty<string>();
        SourceRoot = sourceRoot;
        TargetRoot = targetRoot;
        Items = items;
        SourceEntryCount = sourceEntryCount;
        TargetEntryCount = targetEntryCount;
        // Totals come from the list given here; Count never recounts Items.
        foreach (var item in items) _counts[(int)item.Status]++;
    }

    public string SourceRoot { get; }
    public string TargetRoot { get; }
    public IReadOnlyList<ComparisonItem> Items { get; }
    public int SourceEntryCount { get; }
    public int TargetEntryCount { get; }

    /// <summary>Sync-state baseline entries no longer seen on either side (FolderBetween only).</summary>
    public IReadOnlyList<string> StaleStatePaths { get; }

    public int Count(ComparisonStatus s) => _counts[(int)s];
    public int Analyzed => Items.Count;
    /// <summary>
    /// Three DifferentSize items plus two DifferentContent items give five.
    /// </summary>
    public int Different => Count(ComparisonStatus.DifferentSize) + Count(ComparisonStatus.DifferentContent);
}
