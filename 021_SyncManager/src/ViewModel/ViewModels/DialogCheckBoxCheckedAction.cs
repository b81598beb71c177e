/*
 * Parameterless callback with no result, run when the checkbox is checked.
 */
namespace SyncManager.ViewModel.ViewModels
{
    public delegate void DialogCheckBoxCheckedAction();
}
