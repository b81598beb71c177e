/*
 * Declares only an empty parameterless constructor and no command members.
 */
namespace WellaNia.ViewModel.Commands
{
    public class ShowApplicationCommand
    {
        public ShowApplicationCommand()
        {
        }
    }
}
