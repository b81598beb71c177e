/*
 * Turns gitignore-like pattern lines into compiled regex rules and answers, for each relative
 * path, whether it is filtered out. Parse converts '/' to '\', skips blanks and '#' lines, reads a
 * trailing '\' as directory-only and a leading '\' as anchored, then builds each regex through
 * BuildRegex and GlobToRegex. IsExcluded tests every exclude rule first. When include rules exist,
 * a file must then match at least one of them. Paths are expected to use '\' as separator.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace SyncManager.Core.Filtering;

/// <summary>Filtro de caminhos relativos com padrões no estilo .gitignore: # comenta, \ no início ancora na raiz, \ no fim vale só para pastas.</summary>
public sealed class PathFilter
{
    /// <summary>
    /// Holds no rules, so IsExcluded on it always returns false.
    /// </summary>
    public static readonly PathFilter Empty = new(Array.Empty<string>());

    private readonly List<Rule> _excludes;
    private readonly List<Rule> _includes;

    public PathFilter(IEnumerable<string> excludePatterns, IEnumerable<string>? includePatterns = null, bool caseSensitive = false, bool wildcards = true)
    {
        _excludes = Parse(excludePatterns, caseSensitive, wildcards);
        _includes = Parse(includePatterns ?? Array.Empty<string>(), caseSensitive, wildcards);
    }

    public bool IsEmpty => _excludes.Count == 0 && _includes.Count == 0;

    /// <summary>Exclusões valem para arquivos e pastas; com inclusões definidas, só os arquivos que batem em alguma entram.</summary>
    public bool IsExcluded(string relativePath, bool isDirectory)
    {
        // Rules without a separator are tested against the last segment only, e.g. "a\b\c.txt" is
        // tested as "c.txt".
        var name = relativePath;
        var slash = relativePath.LastIndexOf('\\');
        if (slash >= 0) name = relativePath[(slash + 1)..];

        foreach (var rule in _excludes)
        {
            if (rule.DirectoryOnly && !isDirectory) continue;
            if (rule.Regex.IsMatch(rule.MatchFullPath ? relativePath : name)) return true;
        }

        // Include rules never exclude a directory; only exclude rules can.
        if (_includes.Count > 0 && !isDirectory)
        {
            foreach (var rule in _includes)
            {
                if (rule.Regex.IsMatch(rule.MatchFullPath ? relativePath : name)) return false;
            }
            return true;
        }
        return false;
    }

    private static List<Rule> Parse(IEnumerable<string> patterns, bool caseSensitive, bool wildcards)
    {
        var rules = new List<Rule>();
        var options = (caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase) | RegexOptions.CultureInvariant | RegexOptions.Compiled;

        foreach (var raw in patterns)
        {
            // Converting '/' first lets patterns use either separator.
            var pattern = raw.Trim().Replace('/', '\\');
            if (pattern.Length == 0 || pattern[0] == '#') continue;

            // For example, "\bin\" becomes directory-only, anchored and "bin".
            var directoryOnly = pattern.EndsWith('\\');
            pattern = pattern.TrimEnd('\\');
            var anchored = pattern.StartsWith('\\');
            pattern = pattern.TrimStart('\\');
            if (pattern.Length == 0) continue;

            // A pattern with an inner separator, like "a\b", is matched against the whole relative
            // path.
            var matchFullPath = anchored || pattern.Contains('\\');
            rules.Add(new Rule(new Regex(BuildRegex(pattern, anchored, matchFullPath, wildcards), options), directoryOnly, matchFullPath));

            // "pasta\*" também casa a própria pasta, não só o que está dentro dela.
            if (pattern.EndsWith("\\*"))
            {
                // For example, "logs\*" yields folder "logs", which gets an extra directory-only
                // rule.
                var folder = pattern[..^2];
                if (folder.Length > 0)
                {
                    var folderHasSeparator = folder.Contains('\\');
                    rules.Add(new Rule(new Regex(BuildRegex(folder, anchored, folderHasSeparator, wildcards), options), true, folderHasSeparator || anchored));
                }
            }
        }
        return rules;
    }

    private static string BuildRegex(string pattern, bool anchored, bool matchFullPath, bool wildcards)
    {
        var body = wildcards ? GlobToRegex(pattern) : Regex.Escape(pattern);
        if (anchored) return "^" + body + "$";
        // The (^|\\) prefix lets an unanchored path pattern start at any segment: "a\b" matches
        // "x\a\b" but not "xa\b".
        return matchFullPath ? @"(^|\\)" + body + "$" : "^" + body + "$";
    }

    private static string GlobToRegex(string glob)
    {
        var sb = new StringBuilder();
        for (var i = 0; i < glob.Length; i++)
        {
            var c = glob[i];
            if (c == '*')
            {
                // "**" becomes ".*", which crosses separators.
                if (i + 1 < glob.Length && glob[i + 1] == '*')
                {
                    sb.Append(".*");
                    i++;
                }
                else if (i == glob.Length - 1 && i > 0 && glob[i - 1] == '\\')
                    sb.Append(".*");
                else
                    sb.Append(@"[^\\]*");
            }
            else if (c == '?')
                sb.Append(@"[^\\]");
            else
                sb.Append(Regex.Escape(c.ToString()));
        }
        return sb.ToString();
    }

    private sealed record Rule(Regex Regex, bool DirectoryOnly, bool MatchFullPath);
}
