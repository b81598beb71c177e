/*
 * Edits the schedule of one profile at a time: LoadAsync copies a stored ScheduleDefinition, or a
 * blank default, into bindable fields, and every edit raises Preview, which rebuilds and validates
 * a definition on each read. SaveAsync registers the built definition with the scheduler service
 * and then persists it, RemoveAsync undoes both, and RunNowAsync triggers the existing task.
 * _hasSavedSchedule gates Remove and RunNow and decides whether RefreshStatusAsync queries the
 * scheduler. Successful saves and removals raise ScheduleChanged so the profile list can reload.
 */
using System.Globalization;
using System.Windows.Input;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;
using SyncManager.Wpf.Services;

namespace SyncManager.Wpf.ViewModels;

public sealed class ScheduleViewModel : ObservableObject
{
    private readonly IScheduleRepository _schedules;
    private readonly ISchedulerService _scheduler;
    private readonly IDialogService _dialogs;

    public ScheduleViewModel(IScheduleRepository schedules, ISchedulerService scheduler, IDialogService dialogs)
    {
        _schedules = schedules;
        _scheduler = scheduler;
        _dialogs = dialogs;

        // These are the options LoadAsync matches the stored kind against; the first entry is the
        // default selection.
        Kinds =
        [
            new KindOption(ScheduleKind.Daily, "Todos os dias"),
            new KindOption(ScheduleKind.Weekly, "Dias da semana selecionados"),
            new KindOption(ScheduleKind.EveryHours, "A cada X horas"),
            new KindOption(ScheduleKind.Monthly, "Mensalmente"),
            new KindOption(ScheduleKind.None, "Sem horário recorrente (somente ao entrar no Windows)"),
        ];
        _kind = Kinds[0];
        // Days 1 to 28 plus a final entry with Value 0 for the last day of the month, 29 options
        // in all; days 29 to 31 are not offered.
        DaysOfMonth = Enumerable.Range(1, 28)
            .Select(d => new DayOfMonthOption(d, $"Dia {d}"))
            .Append(new DayOfMonthOption(0, "Último dia do mês"))
            .ToArray();
        _dayOfMonth = DaysOfMonth[0];

        SaveCommand = new AsyncRelayCommand(SaveAsync);
        // Remove and RunNow need a stored schedule; changes to _hasSavedSchedule reach the buttons
        // through InvalidateRequerySuggested.
        RemoveCommand = new AsyncRelayCommand(RemoveAsync, () => _hasSavedSchedule);
        RunNowCommand = new AsyncRelayCommand(RunNowAsync, () => _hasSavedSchedule);
        // Presets go through the Days setter, so the day checkboxes and Preview refresh.
        PresetWeekdaysCommand = new RelayCommand(() => Days = WeekDays.Weekdays);
        PresetAllCommand = new RelayCommand(() => Days = WeekDays.All);
    }

    public IReadOnlyList<KindOption> Kinds { get; }
    public IReadOnlyList<DayOfMonthOption> DaysOfMonth { get; }

    public AsyncRelayCommand SaveCommand { get; }
    public AsyncRelayCommand RemoveCommand { get; }
    public AsyncRelayCommand RunNowCommand { get; }
    public RelayCommand PresetWeekdaysCommand { get; }
    public RelayCommand PresetAllCommand { get; }

    public event Action? ScheduleChanged;

    public string Title => "Agendamento — " + _profile.Name;
    public string ProfileSummary => _profile.SourcePath + "   →   " + _profile.TargetPath;

    /// <summary>
    /// Starts as an empty profile whose Id is 0, so HasProfile stays false until LoadAsync runs.
    /// </summary>
    private SyncProfile _profile = new();
    /// <summary>
    /// Supplies Id and TaskName to Build, so saving updates the stored schedule instead of adding
    /// another.
    /// </summary>
    private ScheduleDefinition _existing = new();
    private bool _hasSavedSchedule;
    private KindOption _kind;
    private DayOfMonthOption _dayOfMonth;
    private bool _runOnStartup;
    private int _delay;
    private string _time = "02:00";
    private WeekDays _days = WeekDays.Weekdays;
    private int _hours = 6;
    private bool _enabled = true;
    private string _taskStatus = "";
    private string _message = "";

    public KindOption SelectedKind
    {
        get => _kind;
        set
        {
            // Null values from the binding are ignored so _kind is never null; the Show flags
            // depend on the kind and are re-raised with it.
            if (value is not null && SetProperty(ref _kind, value))
            {
                OnPropertyChanged(nameof(ShowTime));
                OnPropertyChanged(nameof(ShowWeekly));
                OnPropertyChanged(nameof(ShowInterval));
                OnPropertyChanged(nameof(ShowMonthly));
                Changed();
            }
        }
    }

    /// <summary>
    /// Time applies to daily, weekly and monthly kinds; EveryHours and None hide it.
    /// </summary>
    public bool ShowTime => _kind.Kind is ScheduleKind.Daily or ScheduleKind.Weekly or ScheduleKind.Monthly;
    public bool ShowWeekly => _kind.Kind == ScheduleKind.Weekly;
    public bool ShowInterval => _kind.Kind == ScheduleKind.EveryHours;
    public bool ShowMonthly => _kind.Kind == ScheduleKind.Monthly;

    public string Time
    {
        get => _time;
        set { if (SetProperty(ref _time, value)) Changed(); }
    }

    public int Hours
    {
        get => _hours;
        set { if (SetProperty(ref _hours, value)) Changed(); }
    }

    public DayOfMonthOption SelectedDayOfMonth
    {
        get => _dayOfMonth;
        set { if (value is not null && SetProperty(ref _dayOfMonth, value)) Changed(); }
    }

    public bool RunOnStartup
    {
        get => _runOnStartup;
        set { if (SetProperty(ref _runOnStartup, value)) Changed(); }
    }

    public int DelayMinutes
    {
        get => _delay;
        set { if (SetProperty(ref _delay, value)) Changed(); }
    }

    public bool Enabled
    {
        get => _enabled;
        set { if (SetProperty(ref _enabled, value)) Changed(); }
    }

    public string TaskStatus
    {
        get => _taskStatus;
        private set => SetProperty(ref _taskStatus, value);
    }

    public string Message
    {
        get => _message;
        private set => SetProperty(ref _message, value);
    }

    public bool HasProfile => _profile.Id > 0;

    public WeekDays Days
    {
        get => _days;
        set
        {
            // The seven day booleans are views over the _days flags, so each one is notified
            // whenever the flags change.
            if (!SetProperty(ref _days, value)) return;
            foreach (var name in new[] { nameof(Sunday), nameof(Monday), nameof(Tuesday), nameof(Wednesday), nameof(Thursday), nameof(Friday), nameof(Saturday) })
                OnPropertyChanged(name);
            Changed();
        }
    }

    private bool Day(WeekDays d) => _days.HasFlag(d);
    /// <summary>
    /// Sets or clears one flag through Days so it notifies; e.g. Weekdays with Saturday turned on
    /// becomes Weekdays | Saturday.
    /// </summary>
    private void SetDay(WeekDays d, bool on) => Days = on ? _days | d : _days & ~d;

    public bool Sunday { get => Day(WeekDays.Sunday); set => SetDay(WeekDays.Sunday, value); }
    public bool Monday { get => Day(WeekDays.Monday); set => SetDay(WeekDays.Monday, value); }
    public bool Tuesday { get => Day(WeekDays.Tuesday); set => SetDay(WeekDays.Tuesday, value); }
    public bool Wednesday { get => Day(WeekDays.Wednesday); set => SetDay(WeekDays.Wednesday, value); }
    public bool Thursday { get => Day(WeekDays.Thursday); set => SetDay(WeekDays.Thursday, value); }
    public bool Friday { get => Day(WeekDays.Friday); set => SetDay(WeekDays.Friday, value); }
    public bool Saturday { get => Day(WeekDays.Saturday); set => SetDay(WeekDays.Saturday, value); }

    /// <summary>
    /// Recomputed on every read: a valid schedule is shown through Describe, otherwise the joined
    /// validation text behind a warning sign.
    /// </summary>
    public string Preview
    {
        get
        {
            var (schedule, error) = Build();
            return error is null ? schedule!.Describe() : "⚠ " + error;
        }
    }

    private void Changed() => OnPropertyChanged(nameof(Preview));

    /// <summary>
    /// Sets the profile first so Title and ProfileSummary update at once, then writes the backing
    /// fields directly, avoiding one Preview notification per field.
    /// </summary>
    public async Task LoadAsync(SyncProfile profile)
    {
        _profile = profile;
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(ProfileSummary));

        var existing = await _schedules.GetByProfileAsync(profile.Id);
        // If another LoadAsync replaced _profile while the repository call was pending, this
        // result belongs to an older selection and is dropped.
        if (!ReferenceEquals(_profile, profile)) return;
        _hasSavedSchedule = existing is not null;
        // With no stored schedule, the defaults of a new ScheduleDefinition for this profile fill
        // the form, and Remove and RunNow stay disabled.
        _existing = existing ?? new ScheduleDefinition { ProfileId = profile.Id };

        // Kinds.First throws if the stored kind matches none of the options.
        _kind = Kinds.First(k => k.Kind == _existing.Kind);
        _time = _existing.TimeOfDay.ToString("hh\\:mm", CultureInfo.InvariantCulture);
        // A stored empty day set is shown as weekdays instead of all boxes unchecked.
        _days = _existing.Days == WeekDays.None ? WeekDays.Weekdays : _existing.Days;
        // Converts minutes to whole hours, rounding down, with a minimum of 1; e.g. 360 gives 6,
        // 90 gives 1 and 0 gives 1.
        _hours = Math.Max(1, _existing.IntervalMinutes / 60);
        // An unmatched stored day value falls back to day 1.
        _dayOfMonth = DaysOfMonth.FirstOrDefault(d => d.Value == _existing.DayOfMonth) ?? DaysOfMonth[0];
        _runOnStartup = _existing.RunOnStartup;
        _delay = _existing.DelayMinutes;
        _enabled = _existing.Enabled;
        _message = "";

        // An empty property name tells WPF bindings that every property changed, covering all
        // fields set above, Preview included.
        OnPropertyChanged(string.Empty);
        await RefreshStatusAsync();
        // The Remove and RunNow predicates read _hasSavedSchedule, which WPF does not observe, so
        // command state is requeried explicitly.
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Returns either a definition or an error, never both. The time must parse for every kind,
    /// even when ShowTime hides it, accepting "9:05" or "18:30" but not "18.30".
    /// </summary>
    private (ScheduleDefinition? Schedule, string? Error) Build()
    {
        if (!TimeSpan.TryParseExact(_time.Trim(), ["h\\:mm", "hh\\:mm"], CultureInfo.InvariantCulture, out var time)
            || time >= TimeSpan.FromHours(24))
            return (null, "Informe o horário no formato HH:mm (ex.: 18:30).");

        // IntervalMinutes is the hour count times 60, e.g. 6 hours gives 360.
        var schedule = new ScheduleDefinition
        {
            Id = _existing.Id,
            ProfileId = _profile.Id,
            Kind = _kind.Kind,
            TimeOfDay = time,
            Days = _days,
            IntervalMinutes = _hours * 60,
            DayOfMonth = _dayOfMonth.Value,
            RunOnStartup = _runOnStartup,
            DelayMinutes = _delay,
            Enabled = _enabled,
            TaskName = _existing.TaskName,
        };
        var errors = schedule.Validate();
        // All of Validate's messages are joined with spaces into one error string.
        return errors.Count > 0 ? (null, string.Join(" ", errors)) : (schedule, null);
    }

    public async Task SaveAsync()
    {
        var (schedule, error) = Build();
        if (schedule is null)
        {
            _dialogs.ShowError("Agendamento", error!);
            return;
        }

        try
        {
            // The task is registered first and its returned name is stored in the definition saved
            // next; if registration throws, nothing is saved.
            schedule.TaskName = await _scheduler.ApplyAsync(_profile, schedule);
            // Replaces _existing with the saved record, so a later save reuses its Id.
            _existing = await _schedules.SaveAsync(schedule);
            _hasSavedSchedule = true;
            await RefreshStatusAsync();
            Message = "Agendamento salvo e registrado no Agendador de Tarefas.";
            CommandManager.InvalidateRequerySuggested();
            ScheduleChanged?.Invoke();
        }
        catch (Exception ex)
        {
            _dialogs.ShowError("Não foi possível agendar", ex.Message);
        }
    }

    public async Task RemoveAsync()
    {
        var confirm = _dialogs.Confirm(
            "Remover agendamento",
            "Remover o agendamento do perfil \"" + _profile.Name + "\"?\nO perfil e o histórico são mantidos.",
            isWarning: true);
        if (!confirm) return;

        try
        {
            // The task is removed before the stored schedule; if the scheduler call throws, the
            // record and _hasSavedSchedule stay as they were.
            await _scheduler.RemoveAsync(_profile.Id);
            await _schedules.DeleteByProfileAsync(_profile.Id);
            _hasSavedSchedule = false;
            await RefreshStatusAsync();
            Message = "Agendamento removido.";
            CommandManager.InvalidateRequerySuggested();
            ScheduleChanged?.Invoke();
        }
        catch (Exception ex)
        {
            _dialogs.ShowError("Não foi possível remover o agendamento", ex.Message);
        }
    }

    /// <summary>
    /// On success only a fixed status text is set; failures go to an error dialog.
    /// </summary>
    private async Task RunNowAsync()
    {
        try
        {
            await _scheduler.RunNowAsync(_profile.Id);
            TaskStatus = "Tarefa disparada agora pelo Agendador do Windows. Veja o resultado no Histórico.";
        }
        catch (Exception ex)
        {
            _dialogs.ShowError("Não foi possível executar a tarefa", ex.Message);
        }
    }

    /// <summary>
    /// Without a saved schedule no scheduler query is made. Otherwise the status shows the task
    /// state, plus next and last run in local time when known, or a warning when the task is gone;
    /// query failures become status text instead of a dialog.
    /// </summary>
    private async Task RefreshStatusAsync()
    {
        if (!_hasSavedSchedule)
        {
            TaskStatus = "Este perfil ainda não tem agendamento.";
            return;
        }
        try
        {
            var info = await _scheduler.GetInfoAsync(_profile.Id);
            TaskStatus = info.Exists
                ? $"Tarefa: {info.State}" +
                  (info.NextRun is { } next ? $"  |  próxima execução: {next.LocalDateTime:yyyy-MM-dd HH:mm}" : "") +
                  (info.LastRun is { } last ? $"  |  última: {last.LocalDateTime:yyyy-MM-dd HH:mm} (resultado {info.LastResult})" : "")
                : "⚠ A tarefa não existe mais no Agendador do Windows (foi removida fora do SyncManager). Salve para recriá-la.";
        }
        catch (Exception ex)
        {
            TaskStatus = "Não foi possível consultar o Agendador do Windows: " + ex.Message;
        }
    }
}
