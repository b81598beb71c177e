/*
 * Keeps the FTP task list for its view. LoadTasksAsync fetches all tasks from the task service,
 * filters them by name and sorts them, and each change to FilterText triggers a reload. Editing
 * and running build child view models through the injected factories and raise events for the view
 * to open. Running generates a checklist of proposed items before any dialog appears, and deletion
 * asks for confirmation first. IsLoading covers loads and checklist generation and gates the
 * delete and run commands.
 */
using System.Collections.ObjectModel;
using SyncManager.Application.Ftp;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

/// <summary>
/// Lists saved FTP tasks and raises events so the view can open the task wizard and the checklist;
/// like FtpConnectionsViewModel, it never shows those dialogs itself.
/// </summary>
public sealed class FtpTasksViewModel : ObservableObject
{
    private readonly IFtpTaskService _taskService;
    private readonly Func<FtpSyncTask, FtpTaskEditViewModel> _editViewModelFactory;
    private readonly Func<FtpSyncTask, IReadOnlyList<FtpChecklistItem>, FtpChecklistViewModel> _checklistViewModelFactory;

    /// <summary>
    /// The bound collection is changed in place with Clear and Add, so the view keeps the same
    /// instance.
    /// </summary>
    public ObservableCollection<FtpSyncTask> Tasks { get; } = [];

    private FtpSyncTask? _selectedTask;
    public FtpSyncTask? SelectedTask
    {
        get => _selectedTask;
        set
        {
            // HasSelection is computed, so it has to be notified here whenever the selection
            // changes.
            if (SetProperty(ref _selectedTask, value))
                OnPropertyChanged(nameof(HasSelection));
        }
    }

    public bool HasSelection => SelectedTask != null;

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set => SetProperty(ref _isLoading, value);
    }

    private string _statusText = string.Empty;
    public string StatusText
    {
        get => _statusText;
        set => SetProperty(ref _statusText, value);
    }

    private string _filterText = string.Empty;
    public string FilterText
    {
        get => _filterText;
        set
        {
            // The reload is not awaited; LoadTasksAsync catches its own exceptions. Every change
            // to the text starts another load.
            if (SetProperty(ref _filterText, value))
                _ = LoadTasksAsync();
        }
    }

    public RelayCommand RefreshCommand { get; }
    public RelayCommand NewTaskCommand { get; }
    public RelayCommand EditTaskCommand { get; }
    public RelayCommand DeleteTaskCommand { get; }
    public RelayCommand RunTaskCommand { get; }

    public event Action<FtpTaskEditViewModel>? RequestEditTaskDialog;
    public event Action<FtpChecklistViewModel>? RequestChecklistDialog;

    public FtpTasksViewModel(
        IFtpTaskService taskService,
        Func<FtpSyncTask, FtpTaskEditViewModel> editViewModelFactory,
        Func<FtpSyncTask, IReadOnlyList<FtpChecklistItem>, FtpChecklistViewModel> checklistViewModelFactory)
    {
        _taskService = taskService;
        _editViewModelFactory = editViewModelFactory;
        _checklistViewModelFactory = checklistViewModelFactory;

        // These async lambdas become async void Actions that RelayCommand does not await, so a
        // click returns before the work finishes.
        RefreshCommand = new RelayCommand(async () => await LoadTasksAsync());
        // A new task with Guid.Empty as its Id goes through the same editor path as an existing
        // task.
        NewTaskCommand = new RelayCommand(() => OpenEditor(new FtpSyncTask { Id = Guid.Empty }));
        // The null-forgiving operator relies on the HasSelection predicate keeping the command
        // disabled when nothing is selected.
        EditTaskCommand = new RelayCommand(() => OpenEditor(SelectedTask!), () => HasSelection);
        DeleteTaskCommand = new RelayCommand(async () => await DeleteAsync(), () => HasSelection && !IsLoading);
        RunTaskCommand = new RelayCommand(async () => await RunAsync(), () => HasSelection && !IsLoading);
    }

    /// <summary>Reloads the tasks; the list is replaced only after the fetch succeeds.</summary>
    public async Task LoadTasksAsync()
    {
        IsLoading = true;
        try
        {
            var tasks = await _taskService.GetAllAsync();
            Tasks.Clear();
            // A blank or whitespace-only filter keeps every task; otherwise a case-insensitive
            // substring match on Name applies, so the filter "bkp" matches "Daily BKP". The
            // results are then ordered by Name.
            foreach (var t in tasks
                         .Where(t => string.IsNullOrWhiteSpace(FilterText) || t.Name.Contains(FilterText, StringComparison.OrdinalIgnoreCase))
                         .OrderBy(t => t.Name))
                Tasks.Add(t);
        }
        catch (Exception ex)
        {
            // When no Application is running, the error is dropped without any message.
            if (System.Windows.Application.Current != null)
                System.Windows.MessageBox.Show($"Falha ao carregar tarefas FTP: {ex.Message}", "Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void OpenEditor(FtpSyncTask task)
    {
        var editVm = _editViewModelFactory(task);
        // Each editor instance gets its own subscription, so saving in it reloads this list.
        editVm.OnSaved += async () => await LoadTasksAsync();
        RequestEditTaskDialog?.Invoke(editVm);
    }

    private async Task DeleteAsync()
    {
        if (SelectedTask == null) return;
        var result = System.Windows.MessageBox.Show(
            $"Deseja realmente excluir a tarefa FTP \"{SelectedTask.Name}\"?\nO histórico de execuções é mantido.",
            "Confirmar Exclusão",
            System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Warning);
        if (result != System.Windows.MessageBoxResult.Yes) return;

        try
        {
            // The task is deleted by Id and the list is reloaded; a failure in either step shows
            // the same error box.
            await _taskService.DeleteAsync(SelectedTask.Id);
            await LoadTasksAsync();
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Erro ao excluir tarefa: {ex.Message}", "Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>Compares the task (nothing is transferred) and hands the proposed actions to the checklist.</summary>
    private async Task RunAsync()
    {
        if (SelectedTask == null) return;
        // The selection is captured so that a selection change during the await cannot change
        // which task gets the checklist.
        var task = SelectedTask;
        IsLoading = true;
        try
        {
            // Progress<string> is created on the UI thread, so its reports are posted back there
            // and StatusText changes on that thread.
            var items = await _taskService.GenerateChecklistAsync(task.Id, new Progress<string>(s => StatusText = s));
            StatusText = $"{items.Count} item(ns) propostos para \"{task.Name}\".";
            // The checklist is raised even when the list of proposed items is empty.
            RequestChecklistDialog?.Invoke(_checklistViewModelFactory(task, items));
        }
        catch (Exception ex)
        {
            StatusText = "Falha ao gerar a checklist.";
            System.Windows.MessageBox.Show($"Falha ao gerar a checklist: {ex.Message}", "Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
        finally
        {
            IsLoading = false;
        }
    }
}
