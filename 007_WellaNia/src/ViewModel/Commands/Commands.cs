/*
 * Shared static instances of the window commands, so callers reference one object of each instead
 * of creating their own.
 */
namespace WellaNia.ViewModel.Commands
{
    public static class Commands
    {
        public static readonly CloseApplicationCommand CloseApplication = new CloseApplicationCommand();

        public static readonly ShowApplicationCommand ShowApplication = new ShowApplicationCommand();

        public static readonly MinimizeApplicationCommand MinimzeApplication = new MinimizeApplicationCommand();

        public static readonly ToggleApplicationSizeCommand ToggleApplication = new ToggleApplicationSizeCommand();
    }
}
