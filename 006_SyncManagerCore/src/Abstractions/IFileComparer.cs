using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

/// <summary>Compara um par de itens conforme as opções de detecção.</summary>
public interface IFileComparer
{
    /// <summary>
    /// Implementations used by DirectoryComparer must return one item for the given relative path.
    /// </summary>
    Task<ComparisonItem> CompareAsync(string relativePath, FileEntry? source, FileEntry? target, CompareOptions options, CancellationToken ct);

    /// <summary>
    /// True se a entrada divergiu da base da última sincronização bem-sucedida —
    /// o mesmo critério usado na comparação, reaplicado aqui na execução.
    /// </summary>
    Task<bool> HasChangedAsync(FileEntry entry, long? baseSize, DateTime? baseModified, string? baseHash, CompareOptions options, CancellationToken ct);
}
