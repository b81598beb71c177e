namespace SyncManager.Wpf.ViewModels;

// Filtro da árvore de comparação.
public enum ComparisonTreeFilter
{
    /// <summary>
    /// All is the default value, so a new filter shows every item.
    /// </summary>
    All,
    Different,
    Identical,
    SourceOnly,
    TargetOnly,
    Conflict,
    Error,
    Checked,
}
