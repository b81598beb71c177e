/*
 * Flips the main window between Maximized and Normal and then raises CanExecuteChanged, although
 * CanExecute always returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SyncManager.ViewModel.Commands
{
    /// <summary>
    /// Switches the main window between maximized and normal size.
    /// </summary>
    public class ToggleApplicationSizeCommand : ICommand
    {
        public void Execute(object parameter)
        {
            // Every state other than Maximized, Minimized included, goes to Maximized.
            Application.Current.MainWindow.WindowState =
                Application.Current.MainWindow.WindowState == WindowState.Maximized
                    ? WindowState.Normal
                    : WindowState.Maximized;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
