/*
 * Holds the editable settings screen state and moves it to and from the settings service.
 * LoadAsync and RestoreDefaults both route values through Apply, which uses the property setters
 * so bound views are notified. SaveAsync builds an AppSettings from the current values, saves it,
 * reloads it, and raises Saved only if every step succeeds. The Category property drives which
 * section is shown through the computed Is and Tag properties.
 */
using SyncManager.Application;
using SyncManager.Wpf.Mvvm;
using SyncManager.Wpf.Services;

namespace SyncManager.Wpf.ViewModels;

/// <summary>
/// Pairs a notification mode with the Portuguese label shown for it in the selector.
/// </summary>
public sealed record NotifyOption(NotifyMode Mode, string Label);

/// <summary>Estado editável das Configurações.</summary>
public sealed class SettingsViewModel : ObservableObject
{
    private readonly SettingsService _service;
    private readonly IDialogService _dialogs;

    /// <summary>
    /// These two are plain auto-properties with no change notification, and SaveAsync does not
    /// write them.
    /// </summary>
    public string DatabasePath { get; set; } = "";
    public string LogDirectory { get; set; } = "";

    public SettingsViewModel(SettingsService service, IDialogService dialogs)
    {
        _service = service;
        _dialogs = dialogs;

        NotifyOptions =
        [
            new NotifyOption(NotifyMode.OnProblems, "Somente quando houver avisos, erros ou conflitos (recomendado)"),
            new NotifyOption(NotifyMode.Always, "Sempre, ao terminar cada execução agendada"),
            new NotifyOption(NotifyMode.Never, "Nunca"),
        ];
        // Preselects the first option (OnProblems) until LoadAsync applies stored values.
        _notify = NotifyOptions[0];

        SaveCommand = new AsyncRelayCommand(SaveAsync);
        RestoreDefaultsCommand = new RelayCommand(RestoreDefaults);
        // Enum.Parse throws if the parameter is null or does not name a SettingsCategory member.
        SelectCategoryCommand = new RelayCommand<string>(c => Category = Enum.Parse<SettingsCategory>(c!));
        OpenLogsCommand = new RelayCommand(_dialogs.OpenLogFolder);
    }

    public AsyncRelayCommand SaveCommand { get; }
    public RelayCommand RestoreDefaultsCommand { get; }
    public RelayCommand<string> SelectCategoryCommand { get; }
    public RelayCommand OpenLogsCommand { get; }

    public event Action? Saved;

    public IReadOnlyList<NotifyOption> NotifyOptions { get; }

    public NotifyOption SelectedNotify
    {
        get => _notify;
        // Null assignments are ignored, so the field always holds one of the NotifyOptions
        // entries.
        set { if (value is not null) SetProperty(ref _notify, value); }
    }

    public int MaxParallelLocal
    {
        get => _local;
        set => SetProperty(ref _local, value);
    }

    public int MaxParallelNetwork
    {
        get => _network;
        set => SetProperty(ref _network, value);
    }

    public int LogRetentionDays
    {
        get => _retention;
        set => SetProperty(ref _retention, value);
    }

    public string DefaultExcludePatterns
    {
        get => _excludes;
        set => SetProperty(ref _excludes, value);
    }

    public bool StartMinimized
    {
        get => _startMinimized;
        set => SetProperty(ref _startMinimized, value);
    }

    public bool ConfirmBeforeExecute
    {
        get => _confirmBeforeExecute;
        set => SetProperty(ref _confirmBeforeExecute, value);
    }

    public string Message
    {
        get => _message;
        private set => SetProperty(ref _message, value);
    }

    private SettingsCategory _category;
    private NotifyOption _notify;
    private bool _startMinimized;
    /// <summary>
    /// These starting values are shown until LoadAsync runs.
    /// </summary>
    private int _local = 4, _network = 2, _retention = 30;
    private string _excludes = "";
    private bool _confirmBeforeExecute = true;
    private string _message = "";

    public SettingsCategory Category
    {
        get => _category;
        set
        {
            // SetProperty returns false when the value is unchanged, so nothing more is raised.
            if (!SetProperty(ref _category, value)) return;
            // The Is and Tag properties are computed from _category, so each one must be announced
            // here or bindings to them would keep stale values.
            foreach (var name in new[]
            {
                nameof(IsGeneral), nameof(IsExecution), nameof(IsFilters), nameof(IsScheduling),
                nameof(IsInterface), nameof(IsLogs), nameof(GeneralTag), nameof(ExecutionTag),
                nameof(FiltersTag), nameof(SchedulingTag), nameof(InterfaceTag), nameof(LogsTag),
            })
                OnPropertyChanged(name);
        }
    }

    public bool IsGeneral => _category == SettingsCategory.General;
    public bool IsExecution => _category == SettingsCategory.Execution;
    public bool IsFilters => _category == SettingsCategory.Filters;
    public bool IsScheduling => _category == SettingsCategory.Scheduling;
    public bool IsInterface => _category == SettingsCategory.Interface;
    public bool IsLogs => _category == SettingsCategory.Logs;

    /// <summary>
    /// Gives "active" only for the selected category and an empty string for all others.
    /// </summary>
    public string GeneralTag => IsGeneral ? "active" : "";
    public string ExecutionTag => IsExecution ? "active" : "";
    public string FiltersTag => IsFilters ? "active" : "";
    public string SchedulingTag => IsScheduling ? "active" : "";
    public string InterfaceTag => IsInterface ? "active" : "";
    public string LogsTag => IsLogs ? "active" : "";

    public async Task LoadAsync()
    {
        // Message is cleared after loading, so any earlier status text disappears.
        var settings = await _service.LoadAsync();
        Apply(settings);
        Message = "";
    }

    private void Apply(AppSettings s)
    {
        MaxParallelLocal = s.MaxParallelLocal;
        MaxParallelNetwork = s.MaxParallelNetwork;
        LogRetentionDays = s.LogRetentionDays;
        DefaultExcludePatterns = s.DefaultExcludePatterns;
        // First throws if the stored mode has no matching entry in NotifyOptions.
        SelectedNotify = NotifyOptions.First(o => o.Mode == s.NotifyMode);
        StartMinimized = s.StartMinimized;
        ConfirmBeforeExecute = s.ConfirmBeforeExecute;
    }

    private void RestoreDefaults()
    {
        // Copies the default values of a new AppSettings into the form but does not save them.
        Apply(new AppSettings());
        Message = "Valores padrão carregados. Clique em Salvar para aplicá-los.";
    }

    public async Task SaveAsync()
    {
        try
        {
            var settings = new AppSettings
            {
                MaxParallelLocal = MaxParallelLocal,
                MaxParallelNetwork = MaxParallelNetwork,
                LogRetentionDays = LogRetentionDays,
                NotifyMode = SelectedNotify.Mode,
                DefaultExcludePatterns = DefaultExcludePatterns,
                StartMinimized = StartMinimized,
                ConfirmBeforeExecute = ConfirmBeforeExecute,
            };
            await _service.SaveAsync(settings);
            // Reloading shows the values as the service returns them after saving. Because
            // LoadAsync clears Message, the success text is set only after the reload.
            await LoadAsync();
            Message = "Configurações salvas.";
            // Saved is raised only when saving and reloading both succeed.
            Saved?.Invoke();
        }
        catch (Exception ex)
        {
            // On any failure the form keeps its edits, shows the exception message in a dialog,
            // and does not raise Saved.
            _dialogs.ShowError("Não foi possível salvar as configurações", ex.Message);
        }
    }
}
