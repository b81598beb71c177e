namespace SyncManager.Wpf.ViewModels;

// As 12 telas do menu lateral.
public enum AppScreen
{
    /// <summary>
    /// Home is the default value of a new AppScreen.
    /// </summary>
    Home,
    Comparison,
    Plan,
    Execution,
    Profiles,
    ProfileEditor,
    Schedules,
    History,
    Logs,
    Settings,
    FtpConnections,
    FtpTasks,
}
