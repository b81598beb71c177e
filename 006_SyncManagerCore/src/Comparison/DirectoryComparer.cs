using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using System.Collections.Concurrent;

namespace SyncManager.Core.Comparison;

/// <summary>Compara duas varreduras e produz o relatório completo e ordenado.</summary>
public sealed class DirectoryComparer
{
    private readonly IFileComparer _comparer;

    public DirectoryComparer(IFileComparer comparer)
    {
        _comparer = comparer;
    }

    /// <summary>
    /// Produces exactly one item per path that appears in either scan or is reported unreliable,
    /// sorted ordinally ignoring case. When states is given, it is the per-path baseline and
    /// enables the since-last-sync decision.
    /// </summary>
    public async Task<ComparisonResult> CompareAsync(
        ScanResult source,
        ScanResult target,
        CompareOptions options,
        IProgress<int>? progress,
        CancellationToken ct,
        IReadOnlyDictionary<string, FileSyncState>? states = null)
    {
        // Keys ignore case, so "A.txt" and "a.txt" are one item. Two entries in one scan that
        // differ only by case make ToDictionary throw ArgumentException.
        var s = source.Entries.ToDictionary(e => e.RelativePath, StringComparer.OrdinalIgnoreCase);
        var t = target.Entries.ToDictionary(e => e.RelativePath, StringComparer.OrdinalIgnoreCase);

        // Itens não confiáveis (erros de leitura) entram no relatório como ERRO/IGNORADO.
        // Sem isso, um arquivo indisponível pareceria ausente e poderia ser excluído
        // por um espelhamento.
        var unreliable = new Dictionary<string, UnreliablePath>(StringComparer.OrdinalIgnoreCase);
        foreach (var u in source.Unreliable.Concat(target.Unreliable))
        {
            // If both sides report the same path, Error replaces Ignored; otherwise the first
            // report is kept.
            if (!unreliable.TryGetValue(u.RelativePath, out var existing)
                || (existing.Status == ComparisonStatus.Ignored && u.Status == ComparisonStatus.Error))
            {
                unreliable[u.RelativePath] = u;
            }
        }

        var all = new HashSet<string>(s.Keys, StringComparer.OrdinalIgnoreCase);
        all.UnionWith(t.Keys);
        all.UnionWith(unreliable.Keys);

        var ordered = all.ToList();
        ordered.Sort(StringComparer.OrdinalIgnoreCase);

        // Paths that are a folder on one side and a file on the other. Everything beneath them is
        // marked Ignored instead of compared.
        var typeConflicts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var rel in ordered)
        {
            if (s.TryGetValue(rel, out var sa) && t.TryGetValue(rel, out var ta) && sa.IsDirectory != ta.IsDirectory)
            {
                typeConflicts.Add(rel);
            }
        }

        // Each result is written to its own index, so the parallel branch keeps the sorted order
        // without locking.
        var items = new ComparisonItem[ordered.Count];
        var done = 0;

        // Parallelism is used only when hashing. A metadata-only comparison is cheap and runs
        // sequentially.
        if (options.VerifyContentByHash && options.MaxDegreeOfParallelism > 1)
        {
            await Parallel.ForEachAsync(
                Enumerable.Range(0, ordered.Count),
                new ParallelOptions { MaxDegreeOfParallelism = options.MaxDegreeOfParallelism, CancellationToken = ct },
                async (i, token) => await CompareAndCount(i, token));
        }
        else
        {
            for (var i = 0; i < ordered.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                await CompareAndCount(i, ct);
            }
        }

        async Task CompareAndCount(int i, CancellationToken token)
        {
            var rel = ordered[i];
            s.TryGetValue(rel, out var sa);
            t.TryGetValue(rel, out var ta);
            var state = states != null && states.TryGetValue(rel, out var st) ? st : null;

            ComparisonItem item;
            // The path itself or any ancestor counts. This way a file under an unreadable folder
            // is reported instead of looking absent.
            var unr = FindUnreliable(rel, unreliable);
            if (unr != null)
            {
                item = FileComparer.Build(rel, sa, ta, options, unr.Status, unr.Message);
            }
            else if (IsInsideAny(rel, typeConflicts))
            {
                item = FileComparer.Build(rel, sa, ta, options, ComparisonStatus.Ignored,
                    "Está dentro de um item em conflito; nada será feito aqui");
            }
            else
            {
                item = await CompareOneAsync(rel, sa, ta, options, state, states != null, token);
            }

            items[i] = item;
            // Interlocked because CompareAndCount may run concurrently. Progress is reported every
            // 200 items and once more at the end with the final count.
            var now = Interlocked.Increment(ref done);
            if (now % 200 == 0)
            {
                progress?.Report(now);
            }
        }

        // Entradas que já tiveram sincronização, mas hoje não há mais nada nos dois lados.
        List<string>? removed = null;
        // Baseline paths missing from both scans are returned as removed. Paths under an
        // unreliable entry are excluded, since their absence cannot be trusted.
        if (states != null)
        {
            foreach (var rel in states.Keys)
            {
                if (!s.ContainsKey(rel) && !t.ContainsKey(rel)
                    && FindUnreliable(rel, unreliable) == null)
                {
                    (removed ??= []).Add(rel);
                }
            }
        }

        progress?.Report(done);
        return new ComparisonResult(options.SourceRoot, options.TargetRoot, items, source.Entries.Count, target.Entries.Count, removed);
    }

    /// <summary>
    /// With a baseline and a file on both sides, the outcome depends on which side changed since
    /// the last sync. Neither gives Identical, one gives that side newer, both give Conflict. Every
    /// other case falls back to the plain comparison; with a baseline, HasSyncState and the
    /// SourceChanged/TargetChanged of each present side are then set on the result.
    /// </summary>
    public async Task<ComparisonItem> CompareOneAsync(
        string rel,
        FileEntry? s,
        FileEntry? t,
        CompareOptions options,
        FileSyncState? state,
        bool trackState,
        CancellationToken ct)
    {
        if (state != null && s is not null && t is not null
            && !s.IsDirectory && !t.IsDirectory)
        {
            var sc = _comparer.HasChangedAsync(s, state.LastSourceSize, state.LastSourceModified, state.LastSourceHash, options, ct);
            var tc = _comparer.HasChangedAsync(t, state.LastTargetSize, state.LastTargetModified, state.LastTargetHash, options, ct);
            // Both sides are checked concurrently, and each check may hash its file.
            await Task.WhenAll(sc, tc);

            // O planejador decide pelos lados alterados; o status só descreve o item.
            ComparisonItem WithState(ComparisonItem i) =>
                i with { HasSyncState = true, SourceChanged = sc.Result, TargetChanged = tc.Result };

            if (!sc.Result && !tc.Result)
            {
                return WithState(FileComparer.Build(rel, s, t, options, ComparisonStatus.Identical,
                    "Inalterado desde a última sincronização (chave de execução)"));
            }

            if (sc.Result && !tc.Result)
            {
                return WithState(FileComparer.Build(rel, s, t, options, ComparisonStatus.SourceNewer,
                    "Edição única na origem desde a última sincronização (chave de execução)"));
            }

            if (!sc.Result && tc.Result)
            {
                return WithState(FileComparer.Build(rel, s, t, options, ComparisonStatus.TargetNewer,
                    "Edição única no destino desde a última sincronização (chave de execução)"));
            }

            var inBase = FileComparer.MatchesBase(s, state.LastSourceSize, state.LastSourceModified, options.TimestampTolerance)
                      && FileComparer.MatchesBase(t, state.LastTargetSize, state.LastTargetModified, options.TimestampTolerance);

            return WithState(FileComparer.Build(rel, s, t, options,
                inBase ? ComparisonStatus.Conflict : ComparisonStatus.Conflict,
                inBase
                    ? "Os dois lados mudaram desde a última sincronização — conflito (chave de execução)"
                    : "Os dois lados mudaram, mas nos dois lados o arquivo está mais novo que a última sincronização — conflito (chave de execução)"));
        }

        // Reached for one-sided items, folders, type mismatches and paths without a baseline.
        var item = await _comparer.CompareAsync(rel, s, t, options, ct);
        if (!trackState || state == null)
        {
            return item;
        }

        // Com histórico, cada lado presente diz se mudou desde a última sincronização
        // (um lado ausente fica null: foi excluído).
        return item with
        {
            HasSyncState = true,
            SourceChanged = s is null ? null : await _comparer.HasChangedAsync(s, state.LastSourceSize, state.LastSourceModified, state.LastSourceHash, options, ct),
            TargetChanged = t is null ? null : await _comparer.HasChangedAsync(t, state.LastTargetSize, state.LastTargetModified, state.LastTargetHash, options, ct)
        };
    }

    /// <summary>True se <paramref name="rel"/> está estritamente dentro de algum caminho da lista.</summary>
    private static bool IsInsideAny(string rel, HashSet<string> set)
    {
        if (set.Count == 0)
        {
            return false;
        }

        // Only ancestors are probed, never the path itself, so the conflicting item is still
        // compared. For example, "a\\b\\c" probes "a\\b" and then "a". The separator is the
        // platform's, as in the scanner's relative paths (PathUtil).
        var probe = rel;
        while (true)
        {
            var i = probe.LastIndexOf(Path.DirectorySeparatorChar);
            if (i < 0)
            {
                return false;
            }

            probe = probe[..i];
            if (set.Contains(probe))
            {
                return true;
            }
        }
    }

    private static UnreliablePath? FindUnreliable(string rel, Dictionary<string, UnreliablePath> map)
    {
        if (map.Count == 0)
        {
            return null;
        }

        // Probes the path itself first, then each ancestor. For example, "a\\b" probes "a\\b" and
        // then "a".
        var probe = rel;
        while (true)
        {
            if (map.TryGetValue(probe, out var u))
            {
                return u;
            }

            var i = probe.LastIndexOf(Path.DirectorySeparatorChar);
            if (i < 0)
            {
                return null;
            }

            probe = probe[..i];
        }
    }
}
