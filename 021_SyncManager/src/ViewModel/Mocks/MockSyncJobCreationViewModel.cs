/*
 * Gives the designer an ISyncJobCreationViewModel that the locator creates with new() in design
 * mode. Every property is a plain auto-property that holds null until assigned, so bound commands
 * do nothing.
 */
#region

using System.Windows.Input;

using SyncManager.Global.Enums;
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;
using SyncManager.Interfaces.ViewModels;

#endregion

namespace SyncManager.ViewModel.Mocks; 

public class MockSyncJobCreationViewModel : ISyncJobCreationViewModel {
    #region Public Properties

    public string SelectedView { get; set; }

    public SyncJob SyncJob { get; set; }

    public ICommand SetLeftLocationCommand { get; set; }

    public ICommand SetLeftLocationOneDriveCommand { get; set; }

    public ICommand SetLeftLocationGoogleDriveCommand { get; set; }

    public ICommand SetLeftLocationDropBoxCommand { get; set; }

    public ICommand SetRightLocationCommand { get; set; }

    public ICommand SetRightLocationOneDriveCommand { get; set; }

    public ICommand SetRightLocationGoogleDriveCommand { get; set; }

    public ICommand SetRightLocationDropBoxCommand { get; set; }

    public ICommand NextViewCommand { get; set; }
    public ICommand LastViewCommand { get; set; }
    public ICommand CancelCommand { get; set; }
    public ICommand SaveSyncJobCommand { get; set; }

    #endregion

    /// <summary>
    /// Ignores the message, so SelectedView and SyncJob change only through their setters.
    /// </summary>
    public void SetView(IShowSyncJobCreationMessage msg) { }
}
