namespace SyncManager.Wpf.ViewModels.Ftp;

/// <summary>
/// Estado visual de um caminho digitado no seletor remoto.
/// </summary>
public enum PathCheckState
{
    /// <summary>
    /// Unknown is the default, used for a path that has not been checked yet.
    /// </summary>
    Unknown,
    Ok,
    Warning,
    Error,
}
