using AbNotification.Windows.Base;
using AbNotification.Windows.Enums;
using AbNotification.Windows.Service.Interfaces;
using SyncManager.Global.Model;
using SyncManager.ViewModel.CustomNotification;
using SyncManager.ViewModel.ViewModels;
using Ookii.Dialogs.Wpf;

namespace SyncManager.Interfaces.Services
{
    /// <summary>
    /// Shows notifications for job errors and for finished manual runs.
    /// </summary>
    public interface INotificationService
    {
        void ShowSyncJobError();
        void ShowManualSyncJobEnded();
    }
}
