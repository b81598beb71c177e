/*
 * Parameterless callback with no result, run when the checkbox is unchecked.
 */
namespace SyncManager.ViewModel.ViewModels
{
    public delegate void DialogCheckBoxUnCheckedAction();
}
