namespace SyncManager.Wpf.ViewModels;

// Ação pedida a partir da lista de perfis.
public enum ProfilesAction
{
    /// <summary>
    /// None is the default and means that no action was requested.
    /// </summary>
    None,
    New,
    Edit,
    Compare,
    Execute,
    Schedule,
}
