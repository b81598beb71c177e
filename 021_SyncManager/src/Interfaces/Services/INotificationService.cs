/*
 * Two parameterless notification calls; callers pass no job, text or dialog options.
 */
using SyncManager.Global.Model;
using SyncManager.ViewModel.ViewModels;
using Ookii.Dialogs.Wpf;

namespace SyncManager.Interfaces.Services
{
    public interface INotificationService
    {
        void ShowSyncJobError();
        void ShowManualSyncJobEnded();
    }
}
