/*
 * Parameterless callback with no result, used as a dialog's decline action.
 */
namespace SyncManager.ViewModel.ViewModels
{
    public delegate void DialogDeclineAction();
}
