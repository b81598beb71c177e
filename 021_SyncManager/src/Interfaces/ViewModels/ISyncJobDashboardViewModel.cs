/*
 * Dashboard contract: the job collection, a selected job, editing and auto-sync commands, and a
 * StartPolling entry point.
 */
using SyncManager.Global.Model;
using SyncManager.ViewModel.Commands;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace SyncManager.Interfaces.ViewModels
{
    public interface ISyncJobDashboardViewModel
    {
        ObservableCollection<SyncJob> SyncJobs { get; set; }

        SyncJob SelectedSyncJob { get; set; }

        /// <summary>
        /// A separate settable flag, not computed from SyncJobs in this contract.
        /// </summary>
        bool HasSyncJob { get; set; }

        ICommand CreateSyncJobCommand { get; set; }
        ICommand DeleteSyncJobCommand { get; set; }
        /// <summary>
        /// Start, stop and start-all commands are typed as the concrete DelegateCommand, while the
        /// other commands are plain ICommand.
        /// </summary>
        DelegateCommand StartSyncJobCommand { get; set; }
        DelegateCommand StopSyncJobCommand { get; set; }

        ICommand EditLeftSourceCommand { get; set; }
        ICommand EditRightSourceCommand { get; set; }

        ICommand ChangeIsSyncJobTitleReadonlyCommand { get; set; }
        ICommand SaveSyncJobTitlecommand { get; set; }
        ICommand SwitchAutoSyncCommand { get; set; }

        DelegateCommand StartAllJobCommand { get; set; }

        void StartPolling();
    }
}
