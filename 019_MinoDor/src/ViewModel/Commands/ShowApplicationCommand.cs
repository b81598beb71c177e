using System;
using System.Windows;
using System.Windows.Input;
using AlbeLix.Helper;

namespace MinoDor.ViewModel.Commands
{
   /// <summary>
   /// This command tries to show the main window of the application, if it's minimized or at background. Used for first starting the application and when registering additional startup files to show the application if a second instance wants to start.
   /// </summary>
   public class ShowApplicationCommand : ICommand
   {
      /// <summary>
      /// executes the show command of this class
      /// </summary>
      /// <param name="parameter"> parameter passed into execute, not used </param>
      public void Execute(object parameter)
      {
         // In the designer there is no running application window to show.
         if (DebugHelper.IsDesignTime()) return;
         // Runs on the dispatcher, since a second instance may trigger this from another thread.
         Application.Current?.Dispatcher?.Invoke(() =>
          {
             if (Application.Current.MainWindow != null)
             {
                // Show alone does not restore a minimized window, so the normal state is set
                // first.
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                   Application.Current.MainWindow.WindowState = WindowState.Normal;
                Application.Current.MainWindow.Show();
                // Restores the taskbar entry in case the window was hidden without one.
                Application.Current.MainWindow.ShowInTaskbar = true;
                Application.Current.MainWindow.Activate();
             }
          });
      }

      /// <summary>
      /// true if command can be executed, otherwise false
      /// </summary>
      /// <param name="parameter"> parameter to evaluate execution ability, not used </param>
      /// <returns> true if command can be executed, otherwise false </returns>
      public bool CanExecute(object parameter)
      {
         return true;
      }

      /// <summary>
      /// raise the RequerySuggested event if command CanExecute condition changed
      /// </summary>
      public event EventHandler CanExecuteChanged
      {
         // CanExecute is always true, so this event only forwards to the CommandManager requery.
         add { CommandManager.RequerySuggested += value; }
         remove { CommandManager.RequerySuggested -= value; }
      }
   }
}
