/*
 * Contract for building a sync job: each side has four location commands (plain, OneDrive, Google
 * Drive, Dropbox), plus navigation, cancel and save commands. The job being edited is held in
 * SyncJob.
 */
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;
using System.Windows.Input;

namespace SyncManager.Interfaces.ViewModels
{
    public interface ISyncJobCreationViewModel
    {
        ICommand SetLeftLocationCommand { get; set; }
        ICommand SetLeftLocationOneDriveCommand { get; set; }
        ICommand SetLeftLocationGoogleDriveCommand { get; set; }
        ICommand SetLeftLocationDropBoxCommand { get; set; }

        ICommand SetRightLocationCommand { get; set; }
        ICommand SetRightLocationOneDriveCommand { get; set; }
        ICommand SetRightLocationGoogleDriveCommand { get; set; }
        ICommand SetRightLocationDropBoxCommand { get; set; }

        ICommand NextViewCommand { get; set; }
        ICommand LastViewCommand { get; set; }
        ICommand CancelCommand { get; set; }
        ICommand SaveSyncJobCommand { get; set; }

        SyncJob SyncJob { get; set; }

        string SelectedView { get; set; }

        /// <summary>
        /// Sets SelectedView from the section name the message carries.
        /// </summary>
        void SetView(IShowSyncJobCreationMessage msg);
    }
}
