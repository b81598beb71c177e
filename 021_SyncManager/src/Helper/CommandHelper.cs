/*
 * Static instances of the four window commands, created once when the class is first used, so
 * every binding that references a field shares that same command object.
 */
using SyncManager.ViewModel.Commands;
using MinoDor.ViewModel.Commands;

namespace SyncManager.Helper
{
    public static class CommandHelper
    {
        public static readonly CloseApplicationCommand CloseApplication = new CloseApplicationCommand();
        public static readonly ShowApplicationCommand ShowApplication = new ShowApplicationCommand();
        public static readonly MinimizeApplicationCommand MinimzeApplication = new MinimizeApplicationCommand();
        public static readonly ToggleApplicationSizeCommand ToggleApplication = new ToggleApplicationSizeCommand();
    }
}
