namespace SyncManager.Wpf.ViewModels;

// Categorias da tela de configurações.
public enum SettingsCategory
{
    /// <summary>
    /// General is the default value of the enum.
    /// </summary>
    General,
    Execution,
    Filters,
    Scheduling,
    Interface,
    Logs,
}
