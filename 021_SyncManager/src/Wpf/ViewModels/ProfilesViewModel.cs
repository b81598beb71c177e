/*
 * Backs the profile list screen: LoadAsync rebuilds Rows from profiles, last runs, schedule
 * records and, for scheduled profiles, live task info from the scheduler service. The current
 * selection enables or disables the commands. New, Edit, Compare, Execute and Schedule do no work
 * here; they raise ActionRequested with the selected profile for the view to handle. Duplicate,
 * delete and sync-state reset act directly through the repositories and then report in Message.
 * When TrackSchedule is on, each selection change loads that profile into the shared
 * ScheduleViewModel, whose ScheduleChanged event in turn triggers a reload of this list.
 */
using System.Collections.ObjectModel;
using SyncManager.Core.Abstractions;
using SyncManager.Wpf.Mvvm;
using SyncManager.Wpf.Services;

namespace SyncManager.Wpf.ViewModels;

public sealed class ProfilesViewModel : ObservableObject
{
    private readonly IProfileRepository _profiles;
    private readonly IExecutionHistoryRepository _history;
    private readonly IDialogService _dialogs;
    private readonly IScheduleRepository _schedules;
    private readonly ISchedulerService _scheduler;
    private readonly IFileSyncStateRepository _syncStates;
    private ProfileRow? _selected;
    private string _message = "";

    /// <summary>
    /// Rebuilt in full by LoadAsync; IsEmpty is derived from its count but is notified by
    /// LoadAsync, not by the collection.
    /// </summary>
    public ObservableCollection<ProfileRow> Rows { get; } = new();

    public ProfilesViewModel(
        IProfileRepository profiles,
        IExecutionHistoryRepository history,
        IDialogService dialogs,
        IScheduleRepository schedules,
        ISchedulerService scheduler,
        IFileSyncStateRepository syncStates,
        ScheduleViewModel schedule)
    {
        _profiles = profiles;
        _history = history;
        _dialogs = dialogs;
        _schedules = schedules;
        _scheduler = scheduler;
        _syncStates = syncStates;
        Schedule = schedule;
        // Salvar no painel de agendamento deixa a tarefa registrada; a linha da lista precisa de
        // reload para refletir isso.
        Schedule.ScheduleChanged += () => _ = LoadAsync();

        // Only profiles using the synchronization method have per-file sync state to reset, so the
        // command is disabled for any other method and when nothing is selected.
        ResetSyncStateCommand = new AsyncRelayCommand(ResetSyncStateAsync,
            () => Selected?.Profile?.Method == Core.Enums.SyncMethod.Synchronization);
        // Each selection-dependent command is gated on Selected being non-null, which is what lets
        // the handlers below dereference Selected! without a check.
        ScheduleCommand = new AsyncRelayCommand(EditScheduleAsync, () => Selected is not null);
        NewCommand = new RelayCommand(() => Raise(ProfilesAction.New));
        EditCommand = new RelayCommand(() => Raise(ProfilesAction.Edit), () => Selected is not null);
        CompareCommand = new RelayCommand(() => Raise(ProfilesAction.Compare), () => Selected is not null);
        ExecuteCommand = new RelayCommand(() => Raise(ProfilesAction.Execute), () => Selected is not null);
        DuplicateCommand = new AsyncRelayCommand(DuplicateAsync, () => Selected is not null);
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => Selected is not null);
    }

    /// <summary>
    /// Raised by Raise with the requested action and the current profile; this view model does
    /// nothing further for those actions.
    /// </summary>
    public event Action<ProfilesRequest>? ActionRequested;

    /// <summary>Painel de agendamento do perfil selecionado.</summary>
    public ScheduleViewModel Schedule { get; }

    /// <summary>
    /// Quando verdadeiro, selecionar um perfil carrega o agendamento dele no painel.
    /// </summary>
    public bool TrackSchedule { get; set; }

    public RelayCommand NewCommand { get; }
    public RelayCommand EditCommand { get; }
    public RelayCommand CompareCommand { get; }
    public RelayCommand ExecuteCommand { get; }
    public AsyncRelayCommand ScheduleCommand { get; }
    public AsyncRelayCommand ResetSyncStateCommand { get; }
    public AsyncRelayCommand DuplicateCommand { get; }
    public AsyncRelayCommand DeleteCommand { get; }

    /// <summary>
    /// Computed from Rows, so LoadAsync raises its change notification explicitly after
    /// repopulating.
    /// </summary>
    public bool IsEmpty => Rows.Count == 0;

    public ProfileRow? Selected
    {
        get => _selected;
        set
        {
            // Side effects run only when the value actually changes; the schedule load is
            // fire-and-forget and is skipped when the selection is cleared.
            if (SetProperty(ref _selected, value))
            {
                OnPropertyChanged(nameof(HasSelection));
                if (TrackSchedule && value is not null) _ = Schedule.LoadAsync(value.Profile);
            }
        }
    }

    public bool HasSelection => _selected is not null;

    public string Message
    {
        get => _message;
        private set => SetProperty(ref _message, value);
    }

    /// <summary>
    /// Builds one row per profile in repository order, matching last runs and schedules by profile
    /// Id; a profile with no entry in the last-runs map gets the default value.
    /// </summary>
    public async Task LoadAsync()
    {
        // Remembers the selected Id, because Rows.Clear below drops the old row objects and the
        // selection has to be restored by Id.
        int? keep = Selected?.Profile.Id;
        var all = await _profiles.GetAllAsync();
        var last = await _history.GetLastRunsAsync();
        var schedules = await _schedules.GetAllAsync();
        Rows.Clear();
        foreach (var p in all)
        {
            schedules.TryGetValue(p.Id, out var schedule);
            // O "Estado" da tarefa vem do Agendador do Windows — só consultado quando há agendamento.
            Core.Models.ScheduledTaskInfo? task = null;
            // A failed scheduler query is swallowed so one unreadable task does not stop the list
            // from loading; that row just has no task info.
            if (schedule is not null)
                try { task = await _scheduler.GetInfoAsync(p.Id); } catch { }
            Rows.Add(new ProfileRow(p, last.GetValueOrDefault(p.Id), schedule, task));
        }
        // Reselects the previous profile if it still exists, otherwise the first row, or null for
        // an empty list; e.g. after deleting the selected profile the first row becomes selected.
        Selected = Rows.FirstOrDefault(r => r.Profile.Id == keep) ?? Rows.FirstOrDefault();
        OnPropertyChanged(nameof(IsEmpty));
        Message = all.Count == 0
            ? "Nenhum perfil salvo ainda. Use \"Novo\" para criar o primeiro."
            : $"{all.Count} perfil(is).";
    }

    /// <summary>
    /// New goes through here as well, so it also carries the selected profile, or null when nothing
    /// is selected.
    /// </summary>
    private void Raise(ProfilesAction action)
        => ActionRequested?.Invoke(new ProfilesRequest(action, Selected?.Profile));

    // Duplo-clique na linha abre a edição direto.
    public void EditSelected() { if (Selected is not null) Raise(ProfilesAction.Edit); }

    /// <summary>
    /// Nothing is deleted and Message is unchanged if the user cancels; otherwise all stored file
    /// sync states of the selected profile are removed.
    /// </summary>
    public async Task ResetSyncStateAsync()
    {
        var p = Selected!.Profile;
        if (!_dialogs.Confirm("Zerar histórico de sincronização",
                $"Esquecer o histórico da última sincronização do perfil \"{p.Name}\"?\n\n" +
                "Na próxima execução bidirecional, arquivos diferentes nos dois lados serão tratados como " +
                "CONFLITOS e nenhuma exclusão será propagada. Nenhum arquivo é alterado agora.", isWarning: true))
            return;
        await _syncStates.DeleteAllAsync(p.Id);
        Message = $"Histórico de sincronização de \"{p.Name}\" zerado.";
    }

    /// <summary>
    /// Scheduling is handled by ActionRequested subscribers; the Task return only fits
    /// AsyncRelayCommand.
    /// </summary>
    public Task EditScheduleAsync()
    {
        Raise(ProfilesAction.Schedule);
        return Task.CompletedTask;
    }

    public async Task DuplicateAsync()
    {
        var p = Selected!.Profile;
        var copy = p.Clone();
        // Cleared so the copy is not saved under the original profile's Id.
        copy.Id = 0;
        var baseName = $"{p.Name} (cópia)";
        var name = baseName;
        // Tries the base name first, then appends 2, 3 and so on until the name is free; e.g. with
        // "A (cópia)" and "A (cópia) 2" taken, the copy becomes "A (cópia) 3".
        for (int i = 2; await _profiles.NameExistsAsync(name); i++) name = $"{baseName} {i}";
        copy.Name = name;
        try
        {
            var saved = await _profiles.SaveAsync(copy);
            // The saved copy only appears in Rows after the reload, and selecting it by saved.Id
            // overrides the selection LoadAsync restored.
            await LoadAsync();
            Selected = Rows.FirstOrDefault(r => r.Profile.Id == saved.Id);
            Message = $"Perfil duplicado como \"{saved.Name}\".";
        }
        catch (Exception ex) { _dialogs.ShowError("Não foi possível duplicar", ex.Message); }
    }

    public async Task DeleteAsync()
    {
        var p = Selected!.Profile;
        if (!_dialogs.Confirm("Excluir perfil",
                $"Excluir o perfil \"{p.Name}\"?\n\nO histórico de execuções dele é mantido. " +
                "Os arquivos das pastas não são afetados.", isWarning: true))
            return;
        try
        {
            // Only a profile with a stored schedule has a task to remove, so the scheduler is
            // called only in that case.
            bool hadSchedule = await _schedules.GetByProfileAsync(p.Id) is not null;
            // A tarefa do perfil precisa ser removida antes: é uma config externa do
            // Windows que não cai em cascata com o banco. Se falhar, avisamos depois de
            // concluir a exclusão — o perfil não pode ficar preso por causa da tarefa.
            string taskError = "";
            if (hadSchedule)
                try { await _scheduler.RemoveAsync(p.Id); }
                catch (Exception exTask) { taskError = exTask.Message; }

            // Runs whether or not the task removal failed; a failure here goes to the outer catch
            // and the list is not reloaded.
            await _profiles.DeleteAsync(p.Id);
            await LoadAsync();
            Message = $"Perfil \"{p.Name}\" excluído.";

            // Reported only after the reload and success message, so the user sees the profile is
            // already gone.
            if (taskError.Length > 0)
                _dialogs.ShowError("Tarefa agendada não removida",
                    $"O perfil foi excluído, mas a tarefa \\SyncManager\\Profile_{p.Id} não pôde ser " +
                    $"removida do Agendador de Tarefas:\n{taskError}\n\n" +
                    "Remova-a manualmente.");
        }
        catch (Exception ex) { _dialogs.ShowError("Não foi possível excluir", ex.Message); }
    }
}
