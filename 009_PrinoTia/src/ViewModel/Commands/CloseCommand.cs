using System;
using System.Windows.Input;

namespace PrinoTia.ViewModel.Commands
{
    /// <summary>
    /// A command that closes the registration.
    /// </summary>
    public class CloseCommand : ICommand
    {
        /// <summary>
        /// Determines whether this instance can execute.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns><c>true</c> if this instance can execute; otherwise, <c>false</c>.</returns>
        public bool CanExecute(object parameter)
        {
            // Closing is always allowed, so CanExecute never changes.
            return true;
        }

        /// <summary>
        /// Executes the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter)
        {

            // Persists the registration, closes any window, releases RegisterProgram's wait and
            // runs the completion command.
            RegistrationHelper.CloseRegistraiton();
        }

        /// <summary>
        /// Occurs when this instance can execute has changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;
    }
}
