namespace SyncManager.Wpf.ViewModels.Ftp;

/// <summary>
/// Estado visual de um passo do wizard.
/// </summary>
public enum WizardStepState
{
    /// <summary>
    /// Pending is the default value, used for steps not yet reached.
    /// </summary>
    Pending,
    Current,
    Done,
    Error,
}
