using System;
using System.Windows;
using System.Windows.Input;
using GarmeTo.Model.DataTransferObjects;
using PrinoTia.Model.Api;
using Artefact.Animation;

namespace PrinoTia.ViewModel.Commands
{
    /// <summary>
    /// A command that takes a string parameter and cannot be executed again for five seconds afterwards.
    /// </summary>
    public class ResetPasswordCommand : ICommand
    {
        /// <summary>
        /// Static, so the five-second lockout applies to every instance at once.
        /// </summary>
        private static bool _canExecuteAgain = true;

        /// <summary>
        /// Determines whether this instance can execute.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns><c>true</c> if this instance can execute; otherwise, <c>false</c>.</returns>
        public bool CanExecute(object parameter)
        {
            return _canExecuteAgain;
        }

        /// <summary>
        /// Executes the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter)
        {
            // A non-string parameter is ignored and does not start the lockout.
            if (!(parameter is string))
            {
                return;
            }

            _canExecuteAgain = false;
            // Re-enables after 5000 ms and notifies again so bound controls become active.
            new Timeout(5000, true).OnComplete(timeout =>
            {
                _canExecuteAgain = true;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            });
            // Notifies right away so bound controls disable during the lockout.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when this instance can execute has changed.
        /// </summary>
        public event EventHandler CanExecuteChanged;
    }
}
