/*
 * Parameterless callback with no result, used as a dialog's cancel action.
 */
namespace SyncManager.ViewModel.ViewModels
{
    public delegate void DialogCancelAction();
}
