/*
 * Command that hands its MessageBoxResult parameter to a required callback, with an optional
 * predicate that decides whether it may run.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace PritaNix.Controls.Dialogs.BeldaTor.Commands
{
    public class BeldaTorResultCommand : ICommand
    {
        #region Fields

        readonly Action<MessageBoxResult> _execute = null;
        readonly Predicate<MessageBoxResult> _canExecute = null;

        public BeldaTorResultCommand(Action<MessageBoxResult> execute) : this(execute, null) { }

        public BeldaTorResultCommand(Action<MessageBoxResult> execute, Predicate<MessageBoxResult> canExecute)
        {
            // execute is mandatory, so Execute can call it without a null check; canExecute may be
            // null.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled. The parameter is unboxed to
            // MessageBoxResult, so it must be one: any other type throws InvalidCastException, and
            // null throws NullReferenceException.
            return _canExecute == null ? true : _canExecute((MessageBoxResult)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Handlers join CommandManager.RequerySuggested only when a predicate exists,
                // since otherwise CanExecute can never change.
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
            _execute((MessageBoxResult)parameter);
        }
        #endregion
    }
}
