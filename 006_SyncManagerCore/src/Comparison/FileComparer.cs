/*
 * Decides the status of one relative path from its source and target entries, and checks whether
 * an entry drifted from a recorded baseline. CompareAsync settles absence and folder-versus-file
 * cases first, and only pairs of files reach CompareFilesAsync. That method weighs size,
 * timestamps within TimestampTolerance and, optionally, SHA-256 hashes from IFileSystem.
 * HasChangedAsync reuses MatchesBase for the same tolerance rule. Build is static and is also
 * called by DirectoryComparer to wrap any chosen status in a ComparisonItem.
 */
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Core.Comparison;

/// <summary>Compara um par de itens relativos aplicando as regras de status.</summary>
public sealed class FileComparer : IFileComparer
{
    private readonly IFileSystem _fs;

    public FileComparer(IFileSystem fs)
    {
        _fs = fs;
    }

    public async Task<ComparisonItem> CompareAsync(
        string relativePath,
        FileEntry? s,
        FileEntry? t,
        CompareOptions o,
        CancellationToken ct)
    {
        // Having nothing on either side is a caller error, not a status.
        if (s is null && t is null)
        {
            throw new ArgumentException("Pelo menos um lado deve existir.");
        }

        ComparisonStatus status;
        string? message = null;

        if (t is null)
        {
            status = ComparisonStatus.SourceOnly;
        }
        else if (s is null)
        {
            status = ComparisonStatus.TargetOnly;
        }
        else if (s.IsDirectory != t.IsDirectory)
        {
            status = ComparisonStatus.Conflict;
            message = s.IsDirectory ? "Source é pasta e Target é arquivo" : "Source é arquivo e Target é pasta";
        }
        else if (s.IsDirectory)
        {
            // Folders present on both sides count as identical; no folder attributes are compared.
            status = ComparisonStatus.Identical;
        }
        else
        {
            // IO and access errors while hashing mark only this item as Error. Other exceptions,
            // cancellation included, propagate.
            try
            {
                (status, message) = await CompareFilesAsync(s, t, o, ct);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                status = ComparisonStatus.Error;
                message = ex.Message;
            }
        }

        return Build(relativePath, s, t, o, status, message);
    }

    /// <summary>True se a entrada diverge da base da última sincronização.</summary>
    public async Task<bool> HasChangedAsync(
        FileEntry entry, long? baseSize, DateTime? baseModified, string? baseHash,
        CompareOptions o, CancellationToken ct)
    {
        // Folders never count as changed.
        if (entry.IsDirectory)
        {
            return false;
        }

        // Without a recorded size and time there is no baseline, so the entry counts as changed.
        if (baseSize is null || baseModified is null)
        {
            return true;
        }

        if (entry.Size != baseSize)
        {
            return true;
        }

        // Same size and a time within tolerance means unchanged, with no hashing.
        if (MatchesBase(entry, baseSize, baseModified, o.TimestampTolerance))
        {
            return false;
        }

        // The size matches but the time drifted. Without hash checking or a stored hash, the entry
        // counts as changed; otherwise only a case-insensitive hash mismatch does.
        return !o.VerifyContentByHash
            || baseHash is null
            || !string.Equals(await _fs.ComputeHashAsync(entry.FullPath, ct), baseHash, StringComparison.OrdinalIgnoreCase);
    }

    public static bool MatchesBase(FileEntry entry, long? baseSize, DateTime? baseModified, TimeSpan tolerance)
    {
        // Example: a 2s tolerance, a base at 10:00:00 and an entry at 10:00:01.5 give 1.5s, so it
        // matches.
        return baseSize is not null
            && baseModified is not null
            && entry.Size == baseSize
            && (entry.ModifiedUtc - baseModified.Value).Duration() <= tolerance;
    }

    public static ComparisonItem Build(
        string relativePath,
        FileEntry? s,
        FileEntry? t,
        CompareOptions o,
        ComparisonStatus status,
        string? message)
    {
        // The folder flag comes from the source when present, otherwise from the target. Sizes
        // stay null for absent sides and for folders.
        return new ComparisonItem(
            relativePath,
            Path.Combine(o.SourceRoot, relativePath),
            Path.Combine(o.TargetRoot, relativePath),
            (s ?? t)?.IsDirectory ?? false,
            s is not null,
            t is not null,
            s is null || s.IsDirectory ? null : s.Size,
            t is null || t.IsDirectory ? null : t.Size,
            s?.ModifiedUtc,
            t?.ModifiedUtc,
            status,
            message);
    }

    private async Task<(ComparisonStatus Status, string? Message)> CompareFilesAsync(
        FileEntry s,
        FileEntry t,
        CompareOptions o,
        CancellationToken ct)
    {
        // A positive delta means the source is newer. Example: source at 10:00:05, target at
        // 10:00:00 and a 2s tolerance give 5s, so the times differ and the status is SourceNewer.
        var delta = s.ModifiedUtc - t.ModifiedUtc;
        var sameTime = delta.Duration() <= o.TimestampTolerance;
        var newer = delta > TimeSpan.Zero ? ComparisonStatus.SourceNewer : ComparisonStatus.TargetNewer;

        if (s.Size != t.Size)
        {
            // A size difference with matching times cannot be ordered, so it gets its own status.
            return sameTime
                ? (ComparisonStatus.DifferentSize, "Tamanhos diferentes com a mesma data")
                : (newer, null);
        }

        if (o.VerifyContentByHash)
        {
            // Both hashes are computed concurrently. Equal hashes give Identical even when the
            // times differ.
            var hashes = await Task.WhenAll(_fs.ComputeHashAsync(s.FullPath, ct), _fs.ComputeHashAsync(t.FullPath, ct));
            if (hashes[0] == hashes[1])
            {
                return (ComparisonStatus.Identical, null);
            }

            return sameTime
                ? (ComparisonStatus.DifferentContent, "Mesmo tamanho e data, conteúdo diferente (SHA-256)")
                : (newer, null);
        }

        // Without hashing, equal size plus matching times is treated as identical.
        return sameTime ? (ComparisonStatus.Identical, null) : (newer, null);
    }
}
