namespace SyncManager.Wpf.ViewModels;

// Seções do editor de perfil.
public enum EditorSection
{
    /// <summary>
    /// General is the default section when the editor opens.
    /// </summary>
    General,
    Method,
    Filters,
    Schedule,
    Advanced,
}
