namespace SyncManager.Core.Filtering;

/// <summary>Estado marcado/desmarcado por pasta do FTP, para montar os padrões de inclusão e exclusão da sincronização parcial.</summary>
public sealed class FtpSelectionModel
{
    private readonly List<string> _includes;
    private readonly List<string> _excludes;

    public FtpSelectionModel(IEnumerable<string>? includes = null, IEnumerable<string>? excludes = null)
    {
        _includes = Distinct(includes);
        _excludes = Distinct(excludes);
    }

    public event Action? Changed;

    public IReadOnlyList<string> Includes => _includes;
    public IReadOnlyList<string> Excludes => _excludes;

    /// <summary>Há algum padrão de inclusão — sem ele, marcar um item não limita nada.</summary>
    public bool HasSelection => _includes.Count > 0;

    /// <summary>Estado de uma pasta para o desenho: true marcada, false desmarcada, null parcial, em que há subpastas com choices manuais dos dois lados.</summary>
    public bool? GetState(string relativePath, bool isDirectory)
    {
        var rel = FtpSelectionRules.Normalize(relativePath);
        var included = FtpSelectionRules.IsIncluded(rel, _includes, _excludes);
        if (!isDirectory) return included;
        if (included)
        {
            // The folder is checked, but something below it is excluded, so it draws as partial.
            if (!HasRuleBelow(rel, _excludes)) return true;
            return null;
        }
        // An unchecked folder with an include somewhere below it draws as partial.
        if (!HasRuleBelow(rel, _includes)) return false;
        return null;
    }

    /// <summary>Marca ou desmarca um item: fica com exatamente uma regra explícita, e as do sentido oposto dentro da pasta são removidas.</summary>
    public void SetChecked(string relativePath, bool value)
    {
        var rel = FtpSelectionRules.Normalize(relativePath);
        // The root cannot hold a rule, so an empty path is ignored.
        if (rel.Length == 0) return;

        // Rules on this item and below it are removed first, so that implied is computed only from
        // the parent rules.
        _includes.RemoveAll(r => IsSameOrBelow(r, rel));
        _excludes.RemoveAll(r => IsSameOrBelow(r, rel));

        var implied = FtpSelectionRules.IsIncluded(rel, _includes, _excludes);
        // A rule is added only when it differs from what the parents imply, which keeps the lists
        // as small as possible.
        if (value && !implied)
            _includes.Add(rel);
        else if (!value && implied)
            _excludes.Add(rel);

        Changed?.Invoke();
    }

    public void Clear()
    {
        _includes.Clear();
        _excludes.Clear();
        Changed?.Invoke();
    }

    /// <summary>
    /// The "/" suffix keeps "ab/c" from counting as below "a".
    /// </summary>
    private static bool HasRuleBelow(string dir, List<string> rules) => rules.Any(r => FtpSelectionRules.Normalize(r).StartsWith(dir + "/", StringComparison.OrdinalIgnoreCase));

    private static bool IsSameOrBelow(string rule, string rel)
    {
        var r = FtpSelectionRules.Normalize(rule);
        return r.Equals(rel, StringComparison.OrdinalIgnoreCase) || r.StartsWith(rel + "/", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Duplicates are removed ignoring case, and empty entries are dropped after normalizing.
    /// </summary>
    private static List<string> Distinct(IEnumerable<string>? source) => (source ?? []).Select(FtpSelectionRules.Normalize).Where(s => s.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
}
