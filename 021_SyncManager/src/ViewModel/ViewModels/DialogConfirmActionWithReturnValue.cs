/*
 * Confirm callback that receives one string value and returns nothing.
 */
namespace SyncManager.ViewModel.ViewModels
{
    public delegate void DialogConfirmActionWithReturnValue(string e);
}
