/*
 * Command that minimizes the main window and can run only while the window is not minimized.
 * CanExecuteChanged forwards to CommandManager.RequerySuggested, and Execute invalidates it so
 * bound controls re-check CanExecute right after minimizing.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WellaNia.ViewModel.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState =
                WindowState.Minimized;

            CommandManager.InvalidateRequerySuggested();
        }

        public bool CanExecute(object parameter)
        {
            return Application.Current.MainWindow.WindowState != WindowState.Minimized;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
