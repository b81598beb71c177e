/*
 * Wraps a typed action and an optional typed predicate as a WPF ICommand, casting each object
 * parameter to T before the call. Without a predicate the command can always execute, and WPF's
 * CommandManager decides when to ask again.
 */
using System;
using System.Windows.Input;

namespace AlbeLix.Commands
{
    /// <summary>
    /// A <see cref="RelayCommand"/> whose parameter is a <typeparamref name="T"/>.
    /// </summary>
    public class RelayCommandGeneric<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommandGeneric(Action<T> execute, Predicate<T> canExecute = null)
        {
            // A missing action is rejected here, so Execute never has to check for it.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute((T)parameter);

        public void Execute(object parameter) => _execute((T)parameter);

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
