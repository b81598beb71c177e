/*
 * Wraps a result callback as an ICommand so buttons can pass a MessageBoxResult; without a
 * predicate it is always executable.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace PritaNix.Controls.Dialogs.InternalMessageBox
{
    public class InternalMessageBoxResultCommand : ICommand
    {
        private readonly Action<MessageBoxResult> _execute;
        private readonly Predicate<MessageBoxResult> _canExecute;

        public InternalMessageBoxResultCommand(Action<MessageBoxResult> execute) : this(execute, null)
        {}

        /// <summary>
        /// execute is required; canExecute may be null, which accepts every result.
        /// </summary>
        public InternalMessageBoxResultCommand(Action<MessageBoxResult> execute, Predicate<MessageBoxResult> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is unboxed to MessageBoxResult, so it must be one; a null or
            // other-typed parameter throws.
            return _canExecute == null || _canExecute((MessageBoxResult)parameter);
        }

        /// <summary>
        /// Forwards to CommandManager.RequerySuggested only when a predicate exists, so commands
        /// built without one never raise this event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            // Same unboxing rule as CanExecute.
            _execute((MessageBoxResult)parameter);
        }
    }
}
