using System;
using System.Windows;
using System.Windows.Input;

namespace AlbeLix.Helper
{
    public static class ViewHelper
    {
        /// <summary>
        /// Runs the action on the GUI thread and waits for it. Without a WPF application, or when
        /// already on the GUI thread, it runs directly.
        /// </summary>
        public static void ExecuteOnGuiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }
            dispatcher.Invoke(action);
        }

        /// <summary>
        /// Lets WPF ask every command again whether it can execute.
        /// </summary>
        public static void InvalidateCommands()
        {
            ExecuteOnGuiThread(CommandManager.InvalidateRequerySuggested);
        }
    }
}
