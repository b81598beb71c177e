/*
 * Command that shuts down the application with exit code 1. It can always run, so its
 * CanExecuteChanged ignores subscribers and never raises.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WellaNia.ViewModel.Commands
{
    public class CloseApplicationCommand : ICommand
    {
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
            Application.Current.Shutdown(1);
        }
    }
}
