/*
 * ICommand implementations that forward CanExecuteChanged to CommandManager.RequerySuggested. WPF
 * therefore re-queries CanExecute on input events or when InvalidateRequerySuggested is called,
 * and no command keeps its own list of subscribers. Each variant either runs a synchronous action
 * with an optional predicate, casts a typed parameter, or awaits a task and refuses to start again
 * while that task is running.
 */
using System.Windows.Input;

namespace SyncManager.Wpf.Mvvm;

/// <summary>Comando síncrono; o WPF reavalia CanExecute via CommandManager.RequerySuggested.</summary>
public class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool>? _canExecute;

    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// Without a predicate the command is always executable.
    /// </summary>
    public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;
    public void Execute(object? parameter) => _execute();
    /// <summary>
    /// This invalidates every command's state through CommandManager, not only this one.
    /// </summary>
    public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();
}

/// <summary>Comando com parâmetro; um parâmetro nulo chega como default(T).</summary>
public class RelayCommand<T> : ICommand
{
    private readonly Action<T?> _execute;

    public RelayCommand(Action<T?> execute) => _execute = execute;

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter) => true;

    /// <summary>
    /// A non-null parameter of another type throws InvalidCastException; a null becomes default(T),
    /// for example 0 for int.
    /// </summary>
    public void Execute(object? parameter) => _execute(parameter is null ? default : (T)parameter);

    public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();
}

/// <summary>Comando assíncrono; fica indisponível enquanto a tarefa anterior roda.</summary>
public class AsyncRelayCommand : ICommand
{
    private readonly Func<Task> _execute;
    private readonly Func<bool>? _canExecute;
    private bool _running;

    public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// While a task is running the command reports false, whatever the predicate says.
    /// </summary>
    public bool CanExecute(object? parameter) => !_running && (_canExecute?.Invoke() ?? true);

    /// <summary>
    /// This is async void: if the task throws, the finally block resets _running first, and the
    /// exception then surfaces on the dispatcher.
    /// </summary>
    public async void Execute(object? parameter)
    {
        // Execute re-checks because it can be called directly, bypassing a bound control's
        // CanExecute check.
        if (!CanExecute(parameter)) return;
        _running = true;
        // Invalidating right away disables bound buttons while the task runs; the second
        // invalidation re-enables them.
        CommandManager.InvalidateRequerySuggested();
        try { await _execute(); }
        finally
        {
            _running = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
