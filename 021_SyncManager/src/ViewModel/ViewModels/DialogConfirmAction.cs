/*
 * Parameterless callback with no result, used as a dialog's confirm action.
 */
namespace SyncManager.ViewModel.ViewModels
{
    public delegate void DialogConfirmAction();
}
