namespace SyncManager.Core.Filtering;

/// <summary>Regras de seleção por pasta do FTP — o que não bate em nenhuma regra de inclusão conta como não incluído.</summary>
public static class FtpSelectionRules
{
    /// <summary>
    /// Backslashes become /, and slashes at the ends are cut: "\a\b\" becomes "a/b".
    /// </summary>
    public static string Normalize(string path) => path.Replace('\\', '/').Trim().Trim('/');

    /// <summary>Um caminho relativo entra quando alguma regra de inclusão bate nele e nenhuma regra de exclusão com mais detalhamento bate também.</summary>
    public static bool IsIncluded(string relativePath, IEnumerable<string> includes, IEnumerable<string> excludes)
    {
        var rel = Normalize(relativePath);
        if (rel.Length == 0) return false;
        var include = BestMatchLength(rel, includes);
        if (include < 0) return false;
        // The longest, most specific rule wins: include "a" plus exclude "a/b" leaves "a/c" in and
        // "a/b/x" out. When both have the same length, the exclude wins.
        return BestMatchLength(rel, excludes) < include;
    }

    /// <summary>A pasta pode ter algo dentro que entre na seleção — é o que decide se vale baixar ela.</summary>
    public static bool MayContainIncluded(string relativeDir, IEnumerable<string> includes, IEnumerable<string> excludes)
    {
        var rel = Normalize(relativeDir);
        foreach (var rule in includes)
        {
            var r = Normalize(rule);
            if (r.Length == 0) continue;
            // True when the folder is inside a rule or is an ancestor of one, so a folder on the
            // way to an include is still scanned. Excludes are not consulted here.
            if (Matches(rel, r) || Matches(r, rel)) return true;
        }
        return false;
    }

    private static int BestMatchLength(string rel, IEnumerable<string> rules)
    {
        var best = -1;
        foreach (var rule in rules)
        {
            var r = Normalize(rule);
            if (r.Length == 0 || !Matches(rel, r)) continue;
            if (r.Length > best) best = r.Length;
        }
        return best;
    }

    private static bool Matches(string path, string rule) => path.Equals(rule, StringComparison.OrdinalIgnoreCase) || path.StartsWith(rule + "/", StringComparison.OrdinalIgnoreCase);
}
