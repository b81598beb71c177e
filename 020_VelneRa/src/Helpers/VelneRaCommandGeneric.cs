/*
 * Wraps a delegate taking a T as a WPF ICommand, with an optional predicate that decides whether
 * it can run.
 */
using System;
using System.Windows.Input;

namespace VelneRa.Helpers
{
    public class VelneRaCommandGeneric<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public VelneRaCommandGeneric(Action<T> execute)
            : this(execute, null)
        {
        }

        public VelneRaCommandGeneric(Action<T> execute, Predicate<T> canExecute)
        {
            // An action is required; a null canExecute is allowed and means the command is always
            // enabled.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T, so an object of another type throws
            // InvalidCastException.
            return _canExecute == null || _canExecute((T) parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested only when a predicate
            // exists; without one the answer never changes, so nothing is subscribed.
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public void Execute(object parameter)
        {
            _execute((T) parameter);
        }
    }
}
