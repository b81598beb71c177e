/*
 * Command that switches the main window between Maximized and Normal; any other state, such as
 * Minimized, goes to Maximized. It can always run and raises CanExecuteChanged after each switch.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WellaNia.ViewModel.Commands
{
    public class ToggleApplicationSizeCommand : ICommand
    {
        public void Execute(object parameter)
        {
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
