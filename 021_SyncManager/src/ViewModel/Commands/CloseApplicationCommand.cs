/*
 * Shuts the WPF application down on Execute; CanExecute always returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SyncManager.ViewModel.Commands
{
    /// <summary>
    /// Ends the application.
    /// </summary>
    public class CloseApplicationCommand : ICommand
    {
        /// <summary>
        /// CanExecute never changes, so handlers are discarded and the event never fires.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Application.Current.Shutdown();
        }
    }
}
