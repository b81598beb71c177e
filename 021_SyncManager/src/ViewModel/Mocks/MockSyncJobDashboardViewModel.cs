/*
 * Implements ISyncJobDashboardViewModel with bare auto-properties for the locator to create in
 * design mode. The collection, the selection and every command stay null, and HasSyncJob stays
 * false, unless something sets them.
 */
#region

using System.Collections.ObjectModel;
using System.Windows.Input;

using SyncManager.Global.Model;
using SyncManager.Interfaces.ViewModels;
using SyncManager.ViewModel.Commands;

#endregion

namespace SyncManager.ViewModel.Mocks; 

public class MockSyncJobDashboardViewModel : ISyncJobDashboardViewModel {
    #region Public Properties

    public ObservableCollection<SyncJob> SyncJobs { get; set; }

    public SyncJob SelectedSyncJob { get; set; }

    /// <summary>
    /// Independent of SyncJobs: nothing here keeps this flag in step with the collection.
    /// </summary>
    public bool HasSyncJob { get; set; }
    public ICommand CreateSyncJobCommand { get; set; }
    public ICommand DeleteSyncJobCommand { get; set; }
    public DelegateCommand StartSyncJobCommand { get; set; }
    public DelegateCommand StopSyncJobCommand { get; set; }

    public ICommand EditLeftSourceCommand { get; set; }
    public ICommand EditRightSourceCommand { get; set; }
    public ICommand ChangeIsSyncJobTitleReadonlyCommand { get; set; }
    public ICommand SaveSyncJobTitlecommand { get; set; }
    public ICommand SwitchAutoSyncCommand { get; set; }
    public DelegateCommand StartAllJobCommand { get; set; }

    /// <summary>
    /// Does nothing, so no jobs are fetched or refreshed.
    /// </summary>
    public void StartPolling() { }

    #endregion
}
