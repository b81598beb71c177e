using System;
using System.Windows;
using System.Windows.Input;

namespace SyncManager.ViewModel.Commands
{
    /// <summary>
    /// Minimizes the main window. A parameter false also takes it out of the taskbar, so only the
    /// tray icon brings it back.
    /// </summary>
    public class MinimizeApplicationCommand : ICommand
    {
        public void Execute(object parameter)
        {
            var window = Application.Current.MainWindow;
            window.WindowState = WindowState.Minimized;
            if (parameter is bool showInTaskbar && !showInTaskbar)
            {
                window.Visibility = Visibility.Collapsed;
                window.ShowInTaskbar = false;
            }
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return Application.Current?.MainWindow != null;
        }

        public event EventHandler CanExecuteChanged;
    }
}
