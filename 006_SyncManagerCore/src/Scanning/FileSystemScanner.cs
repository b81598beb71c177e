using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Execution;
using SyncManager.Core.Models;
using SyncManager.Core.Paths;

namespace SyncManager.Core.Scanning;

/// <summary>
/// Lê uma árvore de pastas e devolve as entradas com caminho relativo à raiz.
/// Tudo o que não pôde ser lido com segurança vira <see cref="UnreliablePath"/>, nunca "ausente".
/// </summary>
public sealed class FileSystemScanner : IFileSystemScanner
{
    private readonly IFileSystem _fs;

    public FileSystemScanner(IFileSystem fs)
    {
        _fs = fs;
    }

    public Task<ScanResult> ScanAsync(string root, ScanOptions options, IProgress<ScanProgress>? progress, CancellationToken ct) =>
        Task.Run(() => ScanCoreAsync(root, options, progress, ct), ct);

    private async Task<ScanResult> ScanCoreAsync(string root, ScanOptions options, IProgress<ScanProgress>? progress, CancellationToken ct)
    {
        var entries = new List<FileEntry>();
        var unreliable = new List<UnreliablePath>();
        // O comparador junta as entradas ignorando maiúsculas; um segundo nome que difere só na
        // caixa (possível no Linux) vira erro em vez de derrubar a comparação.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var excludedAtRoot = new HashSet<string>(options.ExcludedRootFolderNames, StringComparer.OrdinalIgnoreCase);
        var filtered = 0;

        var pending = new Stack<(string Full, string Rel)>();
        pending.Push((root, string.Empty));

        while (pending.Count > 0)
        {
            ct.ThrowIfCancellationRequested();
            var (dir, dirRel) = pending.Pop();
            progress?.Report(new ScanProgress(entries.Count, dir));

            List<FileSystemItem> items;
            try
            {
                items = await ListWithRetryAsync(dir, options, ct);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Sem a raiz não há comparação confiável; uma subpasta ilegível só marca a si e ao que tem dentro.
                if (dirRel.Length == 0) throw new ScanFailedException(root, ex.Message, ex);
                unreliable.Add(new UnreliablePath(dirRel, ComparisonStatus.Error, "Não foi possível ler a pasta: " + ex.Message));
                continue;
            }

            foreach (var item in items)
            {
                if (item.IsDirectory && dirRel.Length == 0 && excludedAtRoot.Contains(item.Name)) continue;

                var rel = PathUtil.Combine(dirRel, item.Name);
                if (item.IsDirectory && !options.IncludeSubfolders
                    || !options.IncludeHidden && item.Attributes.HasFlag(FileAttributes.Hidden)
                    || !options.IncludeSystem && item.Attributes.HasFlag(FileAttributes.System)
                    // Os padrões do filtro usam '\' como separador, como no Windows.
                    || options.Filter.IsExcluded(rel.Replace(Path.DirectorySeparatorChar, '\\'), item.IsDirectory))
                {
                    filtered++;
                    continue;
                }

                if (item.IsReparsePoint)
                {
                    unreliable.Add(new UnreliablePath(rel, ComparisonStatus.Ignored, "Link simbólico ou junção: não é seguido"));
                    continue;
                }

                if (!seen.Add(rel))
                {
                    unreliable.Add(new UnreliablePath(rel, ComparisonStatus.Error, "Há dois itens com este nome, diferindo só em maiúsculas/minúsculas"));
                    continue;
                }

                entries.Add(new FileEntry(rel, item.FullPath, item.IsDirectory, item.IsDirectory ? 0 : item.Size, item.ModifiedUtc, item.Attributes));
                if (item.IsDirectory) pending.Push((item.FullPath, rel));
            }
        }

        progress?.Report(new ScanProgress(entries.Count, root));
        return new ScanResult(root, entries, unreliable, filtered);
    }

    /// <summary>Lista uma pasta inteira, repetindo só em erros transitórios (rede, arquivo em uso).</summary>
    private async Task<List<FileSystemItem>> ListWithRetryAsync(string dir, ScanOptions options, CancellationToken ct)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return _fs.EnumerateDirectory(dir).ToList();
            }
            catch (Exception ex) when (attempt < options.TransientRetries && TransientErrors.IsTransient(ex))
            {
                await Task.Delay(options.RetryDelayMs, ct);
            }
        }
    }
}
