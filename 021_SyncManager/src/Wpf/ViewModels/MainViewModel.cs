/*
 * Runs the main window of the sync tool. BuildProfile copies the screen fields into a SyncProfile,
 * and SyncWorkflow.CompareAsync returns an outcome whose plan is grouped into one ItemRow per
 * relative path. The same rows feed both the filtered flat list and the
 * HierarchicalComparisonManager tree. Checkbox edits, conflict resolutions, removals and manual
 * copy or delete plans all go through PlanEditor and replace _outcome with a new plan.
 * ExecuteAsync runs the cached EffectivePlan, which drops unchecked paths. IsBusy gates the
 * commands, _loading keeps profile loading from marking the form dirty, and log entries from any
 * thread are queued and flushed by a timer.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using SyncManager.Application;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Core.Planning;
using SyncManager.Infrastructure;
using SyncManager.Wpf.Mvvm;
using SyncManager.Wpf.Services;
using SyncManager.Wpf.ViewModels.Ftp;

namespace SyncManager.Wpf.ViewModels;

/// <summary>
/// The main window: comparison settings, the comparison list with filters,
/// the plan summary, progress, log and the status bar.
/// </summary>
public sealed class MainViewModel : ObservableObject
{
    private readonly SyncWorkflow _workflow;
    private readonly IDialogService _dialogs;
    private readonly ILogService _log;
    private readonly IProfileRepository _profiles;
    private readonly SettingsService _settings;
    private readonly IServiceProvider _services;

    /// <summary>
    /// Id of the loaded profile. Zero means the form is not yet stored, and ConfirmDiscardChanges,
    /// SaveComparisonAsProfileAsync and OpenEditorWindowAsync all branch on that zero.
    /// </summary>
    private int _profileId;
    /// <summary>
    /// LoadProfile stores a clone here and BuildProfile clones it again before applying the screen
    /// fields, so building or saving a profile never writes into this instance.
    /// </summary>
    private SyncProfile _baseProfile = new(); // the profile being edited (keeps settings not shown on this screen)
    /// <summary>
    /// Backing value for MaxParallel. It is kept in the range 0 to 32 by the property setter and
    /// passed on as MaxParallelFileOperations.
    /// </summary>
    private int _maxParallel;
    private bool _isDirty;
    private bool _loading; // true while a profile is being applied to the controls
    /// <summary>
    /// Used only for plans without destructive operations; plans that delete take their
    /// confirmation flag from the profile's ConfirmDeletes instead. It is refreshed from the stored
    /// settings by ApplyDefaultsAsync and RefreshSettingsAsync.
    /// </summary>
    private bool _confirmBeforeExecute = true;

    /// <summary>
    /// Comparison tree manager behind the hierarchical tree view.
    /// </summary>
    public HierarchicalComparisonManager TreeManager { get; } = new();

    public ObservableCollection<SyncProfile> AvailableProfiles { get; } = new();
    public ObservableCollection<string> LogLines { get; } = new();
    public ObservableCollection<SummaryEntry> ComparisonSummary { get; } = new();
    public ObservableCollection<SummaryEntry> PlanSummary { get; } = new();
    public ObservableCollection<string> Notices { get; } = new();
    public ExecutionViewModel Execution { get; } = new();

    /// <summary>
    /// Log entries can be written from worker threads, so the handler only enqueues the formatted
    /// text here. FlushLog later moves it into LogLines on the dispatcher thread.
    /// </summary>
    private readonly ConcurrentQueue<string> _pendingLog = new();
    private readonly DispatcherTimer _logTimer;
    /// <summary>
    /// A new source is created for each comparison or run and disposed and nulled in that
    /// operation's finally block. CancelCommand cancels whichever one is current, and is enabled
    /// only while IsBusy is true.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Current comparison result. Null means there is nothing to preview or execute. Every plan
    /// edit replaces it with a copy holding the new plan, and a finished execution sets it back to
    /// null.
    /// </summary>
    private CompareOutcome? _outcome;

    /// <summary>
    /// Replaced wholesale by FillRows and ClearResults rather than cleared, so RowsView must be
    /// rebuilt whenever this reference changes. UpdateRows edits it in place.
    /// </summary>
    private ObservableCollection<ItemRow> _rows = new();
    /// <summary>
    /// Case-insensitive index from relative path to the row currently shown for it. UpdateRows and
    /// the tree selection helpers use it to find rows without scanning _rows.
    /// </summary>
    private readonly Dictionary<string, ItemRow> _rowByPath = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Paths the user removed from the list. FillRows and UpdateRows skip them, so they stay hidden
    /// through partial updates and full rebuilds. A new comparison clears the set.
    /// </summary>
    private readonly HashSet<string> _removedFromList = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// A single delegate instance, created once in the constructor and assigned to every row. It
    /// routes each row's checkbox change to OnRowIncludedChanged.
    /// </summary>
    private readonly Action<ItemRow> _includedHook;
    /// <summary>
    /// Cached result of BuildEffectivePlan. Setting it to null forces a rebuild on the next
    /// EffectivePlan call.
    /// </summary>
    private SyncPlan? _effective;
    /// <summary>
    /// The full plan that _effective was derived from. EffectivePlan compares it by reference, so
    /// any replaced _outcome plan invalidates the cache.
    /// </summary>
    private SyncPlan? _effectiveBase;

    private MethodOption _method;
    private DeleteOption _deleteOption;
    private string _profileName = "";
    private string _sourcePath = "";
    private string _targetPath = "";
    private bool _includeSubfolders = true;
    private bool _verifyByHash;
    private bool _verifyCopyByHash;
    private int _toleranceSeconds = 2;
    private bool _includeHidden = true;
    private bool _includeSystem;
    private bool _continueOnError = true;
    private bool _backupBeforeOverwrite = true;
    private string _safetyFolder = "";
    /// <summary>
    /// Newline-separated exclude patterns. Lines splits this text into the profile's
    /// ExcludePatterns, and ApplyDefaultsAsync overwrites it with the stored default patterns.
    /// </summary>
    private string _excludeText = "*.tmp\r\n*.log\r\nThumbs.db\r\ndesktop.ini\r\n.git\\\r\nnode_modules\\\r\nbin\\\r\nobj\\";
    private string _includeText = "";
    private bool _preserveTimestamps = true;
    private bool _preserveAttributes = true;
    private bool _confirmDeletes = true;
    /// <summary>
    /// A fraction of target entries (0.30 is 30%). No property or control exposes it: LoadProfile
    /// copies it from the profile and Apply writes it back unchanged.
    /// </summary>
    private double _massDeleteThreshold = 0.30;

    private bool _isBusy;
    private bool _isExecuting;
    private string _statusMessage = "Selecione ou arraste as pastas Source e Target e clique em Comparar.";
    private string _currentFile = "";
    private double _progressValue;
    private string _progressText = "";
    private string _executionSummary = "";

    private StatusFilter _statusFilter;
    private string _search = "";
    private System.ComponentModel.ICollectionView? _rowsView;
    private int _visibleCount;
    private bool _bottomExpanded;

    private AppScreen _screen = AppScreen.Home;
    private PlanPreviewViewModel? _plan;
    private HomeViewModel? _homePage;
    private ProfilesViewModel? _profilesPage;
    private HistoryViewModel? _historyPage;
    private SettingsViewModel? _settingsPage;
    private ProfileEditorViewModel? _editor;
    private FtpConnectionsViewModel? _ftpConnectionsPage;
    private FtpTasksViewModel? _ftpTasksPage;

    // last computed summary counts per tab (kept to update the tab texts cheaply)
    private int _conflictsTab, _errorsTab;
    /// <summary>
    /// LoadProfile and LoadAvailableProfilesAsync write this backing field directly and raise the
    /// change themselves, bypassing the setter so no second LoadProfile is triggered.
    /// </summary>
    private SyncProfile? _selectedProfileItem;

    public MainViewModel(
        SyncWorkflow workflow,
        IDialogService dialogs,
        ILogService log,
        IProfileRepository profiles,
        SettingsService settings,
        IServiceProvider services)
    {
        _services = services;
        _workflow = workflow;
        _dialogs = dialogs;
        _log = log;
        _profiles = profiles;
        _settings = settings;

        // Both catalogs must be non-empty, because element 0 is the fallback here and in
        // LoadProfile and ClearProfileData.
        Methods = MethodCatalog.Methods;
        _method = Methods[0];
        DeleteOptions = MethodCatalog.DeleteOptions;
        _deleteOption = DeleteOptions[0];
        // The labels double as keys: SelectFilter looks filters up by label and the tab tags
        // compare against it. "Diferentes" is every status other than Identical, so errors and
        // conflicts are included.
        StatusFilters = new[]
        {
            new StatusFilter("Todos", _ => true),
            new StatusFilter("Iguais", r => r.Item.Status == ComparisonStatus.Identical),
            new StatusFilter("Diferentes", r => r.Item.Status != ComparisonStatus.Identical),
            new StatusFilter("Somente Source", r => r.Item.Status == ComparisonStatus.SourceOnly),
            new StatusFilter("Somente Target", r => r.Item.Status == ComparisonStatus.TargetOnly),
            new StatusFilter("Source mais novo", r => r.Item.Status == ComparisonStatus.SourceNewer),
            new StatusFilter("Target mais novo", r => r.Item.Status == ComparisonStatus.TargetNewer),
            new StatusFilter("Conflitos", r => (r.IsConflict || r.Item.Status == ComparisonStatus.Conflict)),
            new StatusFilter("Erros", r => r.Item.Status == ComparisonStatus.Error)
        };
        _statusFilter = StatusFilters[0];

        // The CanExecute lambdas are evaluated again on each requery, which the IsBusy,
        // CurrentScreen and Plan setters request through
        // CommandManager.InvalidateRequerySuggested.
        BrowseSourceCommand = new RelayCommand(() => Browse(true), () => !IsBusy);
        BrowseTargetCommand = new RelayCommand(() => Browse(false), () => !IsBusy);
        BrowseSafetyCommand = new RelayCommand(() =>
        {
            var selected = _dialogs.BrowseFolder(SafetyFolder, "Pasta de segurança");
            if (selected is not null) SafetyFolder = selected;
        }, () => !IsBusy);
        // The tuple swap assigns SourcePath and then TargetPath through Config. Both assignments
        // mark the form dirty, and the first one already discards any existing comparison result.
        SwapSidesCommand = new RelayCommand(() => (SourcePath, TargetPath) = (TargetPath, SourcePath), () => !IsBusy);
        // Drop commands have no CanExecute, so the busy check is made inside the handler instead.
        // A drop during a comparison or run is ignored.
        DropSourceCommand = new RelayCommand<string?>(p => { if (!IsBusy) SourcePath = p!; });
        DropTargetCommand = new RelayCommand<string?>(p => { if (!IsBusy) TargetPath = p!; });

        ShowAllCommand = new RelayCommand(() => SelectFilter("Todos"));
        ShowConflictsCommand = new RelayCommand(() => SelectFilter("Conflitos"));
        ShowErrorsCommand = new RelayCommand(() => SelectFilter("Erros"));

        CompareCommand = new AsyncRelayCommand(CompareAsync, () => !IsBusy);
        PreviewCommand = new RelayCommand(ShowPlan, () => !IsBusy && _outcome is not null);
        BackCommand = new RelayCommand(GoBack, () => !IsBusy);
        ExportPlanCommand = new RelayCommand(ExportPlan, () => Plan is not null);
        // Execute needs an idle view model, a comparison whose full plan is not blocked, and at
        // least one executable operation left after unchecked rows are removed. EffectivePlan is
        // cached, so these requeries do not rebuild the plan each time.
        ExecuteCommand = new AsyncRelayCommand(ExecuteAsync, () => !IsBusy && _outcome is { Plan.IsBlocked: false } && EffectivePlan().ExecutableCount > 0);

        // Kept in a field so FillRows and UpdateRows hand every row the same delegate instance.
        _includedHook = OnRowIncludedChanged;

        SelectRowsCommand = new RelayCommand<SummaryEntry>(SelectRowsOf);
        MarkAllCommand = new RelayCommand(() => SetAllIncluded(true), () => !IsBusy && _outcome is not null);
        UnmarkAllCommand = new RelayCommand(() => SetAllIncluded(false), () => !IsBusy && _outcome is not null);
        // Enabled only while busy. It cancels the token of the comparison or execution that is in
        // progress.
        CancelCommand = new RelayCommand(() => _cts?.Cancel(), () => IsBusy);

        NewProfileCommand = new RelayCommand(NewProfile, () => !IsBusy);
        SaveProfileCommand = new AsyncRelayCommand(SaveProfileAsync, () => !IsBusy);
        SaveComparisonProfileCommand = new AsyncRelayCommand(() => SaveComparisonAsProfileAsync(false), () => !IsBusy);
        SaveComparisonProfileAsCommand = new AsyncRelayCommand(() => SaveComparisonAsProfileAsync(true), () => !IsBusy);
        ManageProfilesCommand = new AsyncRelayCommand(ShowProfilesAsync, () => !IsBusy);
        ShowHomeCommand = new AsyncRelayCommand(ShowHomeAsync, () => !IsBusy);
        ShowComparisonCommand = new RelayCommand(() => GoTo(AppScreen.Comparison));
        ShowSchedulesCommand = new AsyncRelayCommand(ShowSchedulesAsync, () => !IsBusy);
        ShowHistoryCommand = new AsyncRelayCommand(ShowHistoryAsync);
        ShowLogsCommand = new RelayCommand(() => GoTo(AppScreen.Logs));
        ShowSettingsCommand = new AsyncRelayCommand(ShowSettingsAsync);
        ShowFtpConnectionsCommand = new AsyncRelayCommand(ShowFtpConnectionsAsync, () => !IsBusy);
        ShowFtpTasksCommand = new AsyncRelayCommand(ShowFtpTasksAsync, () => !IsBusy);
        ExitCommand = new RelayCommand(() => System.Windows.Application.Current.Shutdown());
        OpenLogFolderCommand = new RelayCommand(_dialogs.OpenLogFolder);
        AboutCommand = new RelayCommand(() => _dialogs.ShowInfo(
            "Sobre o SyncManager",
            "SyncManager — Fase 1 (MVP)\n" +
            "Comparar → Planejar → Visualizar → Executar.\n\n" +
            "Toda alteração em arquivos passa pelo plano de sincronização; a interface nunca copia ou exclui diretamente.\n\n" +
            "Logs: " + _log.LogDirectory));

        // Tree ↔ check coordination
        TreeManager.CheckChanged += () =>
        {
            SyncTreeChecksToRows();
            RaiseTreeChanged();
            IncludeChanged();
        };
        TreeManager.StructureOrFilterChanged += RaiseTreeChanged;

        // Filter commands
        SetTreeFilterCommand = new RelayCommand<string?>(filterName =>
        {
            // The parameter is a ComparisonTreeFilter name given by the view, matched ignoring
            // case. An unknown or null name leaves the active filter unchanged.
            if (Enum.TryParse<ComparisonTreeFilter>(filterName, ignoreCase: true, out var f))
            {
                TreeManager.ActiveFilter = f;
                RaiseTreeChanged();
            }
        });

        ExpandAllTreeCommand = new RelayCommand(() => TreeManager.ExpandAll());
        CollapseAllTreeCommand = new RelayCommand(() => TreeManager.CollapseAll());
        HideNodeCommand = new RelayCommand<ComparisonTreeNode?>(node =>
        {
            if (node is not null) TreeManager.HideNode(node);
        });
        RestoreHiddenCommand = new RelayCommand(() => TreeManager.RestoreHidden());
        // The tree checks and the row flags are both set here, so the two views agree without
        // waiting for a CheckChanged round trip.
        MarkAllTreeCommand = new RelayCommand(() => { TreeManager.SetAllChecked(true); SetAllIncluded(true); });
        UnmarkAllTreeCommand = new RelayCommand(() => { TreeManager.SetAllChecked(false); SetAllIncluded(false); });

        OpenSettingsCommand = new RelayCommand(async () =>
        {
            // Opens the editor window on a snapshot of the current form. Apply already copies
            // _profileId into Id, so a stored profile keeps its identity in the editor.
            var profile = BuildProfile();
            if (_profileId > 0) profile.Id = _profileId;
            await OpenEditorWindowAsync(profile, EditorSection.General);
        });

        ClearProfileCommand = new RelayCommand(ClearProfileData);

        // Only formatting and enqueueing run on the logging thread. Nothing touches the bound
        // collection here.
        _log.EntryWritten += e => _pendingLog.Enqueue(FileLogService.Format(e));
        // Background priority and a 250 ms interval batch bursts of log lines into a few
        // collection updates instead of one per entry.
        _logTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(250) };
        _logTimer.Tick += (_, _) => FlushLog();
        _logTimer.Start();
    }

    // ---------- Filter commands ----------

    public RelayCommand<string?> SetTreeFilterCommand { get; }
    public RelayCommand ExpandAllTreeCommand { get; }
    public RelayCommand CollapseAllTreeCommand { get; }
    public RelayCommand<ComparisonTreeNode?> HideNodeCommand { get; }
    public RelayCommand RestoreHiddenCommand { get; }
    public RelayCommand MarkAllTreeCommand { get; }
    public RelayCommand UnmarkAllTreeCommand { get; }
    public RelayCommand OpenSettingsCommand { get; }
    public RelayCommand ClearProfileCommand { get; }

    // ---------- Tree summary properties ----------

    public int TreeTotalAnalyzed => TreeManager.TotalAnalyzed;
    public int TreeIdenticalCount => TreeManager.IdenticalCount;
    public int TreeDifferentCount => TreeManager.DifferentCount;
    public int TreeSourceOnlyCount => TreeManager.SourceOnlyCount;
    public int TreeTargetOnlyCount => TreeManager.TargetOnlyCount;
    public int TreeConflictCount => TreeManager.ConflictCount;
    public int TreeErrorCount => TreeManager.ErrorCount;
    public int TreeCheckedCount => TreeManager.ExecutableCheckedCount;

    public string FilterAllText => $"Todos ({TreeManager.TotalAnalyzed})";
    public string FilterDiffText => $"Diferenças ({TreeManager.DifferentCount})";
    public string FilterIdenticalText => $"Iguais ({TreeManager.IdenticalCount})";
    public string FilterSourceOnlyText => $"Só origem ({TreeManager.SourceOnlyCount})";
    public string FilterTargetOnlyText => $"Só destino ({TreeManager.TargetOnlyCount})";
    public string FilterConflictText => $"Conflitos ({TreeManager.ConflictCount})";
    public string FilterErrorText => $"Erros ({TreeManager.ErrorCount})";
    public string FilterCheckedText => $"Marcados ({TreeManager.ExecutableCheckedCount})";

    /// <summary>
    /// Each tag is "active" only for the tree filter currently selected, which lets the view style
    /// that filter button.
    /// </summary>
    public string FilterAllTag => TreeManager.ActiveFilter == ComparisonTreeFilter.All ? "active" : "";
    public string FilterDiffTag => TreeManager.ActiveFilter == ComparisonTreeFilter.Different ? "active" : "";
    public string FilterIdenticalTag => TreeManager.ActiveFilter == ComparisonTreeFilter.Identical ? "active" : "";
    public string FilterSourceOnlyTag => TreeManager.ActiveFilter == ComparisonTreeFilter.SourceOnly ? "active" : "";
    public string FilterTargetOnlyTag => TreeManager.ActiveFilter == ComparisonTreeFilter.TargetOnly ? "active" : "";
    public string FilterConflictTag => TreeManager.ActiveFilter == ComparisonTreeFilter.Conflict ? "active" : "";
    public string FilterErrorTag => TreeManager.ActiveFilter == ComparisonTreeFilter.Error ? "active" : "";
    public string FilterCheckedTag => TreeManager.ActiveFilter == ComparisonTreeFilter.Checked ? "active" : "";

    public string TreeSearchText
    {
        get => TreeManager.SearchText;
        set
        {
            // Filtering by text is done by the tree manager. Only this property's own change is
            // raised here; counts and tags are raised by the manager's StructureOrFilterChanged
            // event.
            TreeManager.SearchText = value;
            OnPropertyChanged(nameof(TreeSearchText));
        }
    }

    /// <summary>
    /// Raises every tree-derived count, label and tag. The values are computed on read, so one call
    /// refreshes all filter buttons after a build, a check change or a filter change.
    /// </summary>
    public void RaiseTreeChanged()
    {
        OnPropertyChanged(nameof(TreeTotalAnalyzed));
        OnPropertyChanged(nameof(TreeIdenticalCount));
        OnPropertyChanged(nameof(TreeDifferentCount));
        OnPropertyChanged(nameof(TreeSourceOnlyCount));
        OnPropertyChanged(nameof(TreeTargetOnlyCount));
        OnPropertyChanged(nameof(TreeConflictCount));
        OnPropertyChanged(nameof(TreeErrorCount));
        OnPropertyChanged(nameof(TreeCheckedCount));
        OnPropertyChanged(nameof(FilterAllText));
        OnPropertyChanged(nameof(FilterDiffText));
        OnPropertyChanged(nameof(FilterIdenticalText));
        OnPropertyChanged(nameof(FilterSourceOnlyText));
        OnPropertyChanged(nameof(FilterTargetOnlyText));
        OnPropertyChanged(nameof(FilterConflictText));
        OnPropertyChanged(nameof(FilterErrorText));
        OnPropertyChanged(nameof(FilterCheckedText));
        OnPropertyChanged(nameof(FilterAllTag));
        OnPropertyChanged(nameof(FilterDiffTag));
        OnPropertyChanged(nameof(FilterIdenticalTag));
        OnPropertyChanged(nameof(FilterSourceOnlyTag));
        OnPropertyChanged(nameof(FilterTargetOnlyTag));
        OnPropertyChanged(nameof(FilterConflictTag));
        OnPropertyChanged(nameof(FilterErrorTag));
        OnPropertyChanged(nameof(FilterCheckedTag));
    }

    /// <summary>
    /// Copies the tree's check state into the flat rows.
    /// </summary>
    private void SyncTreeChecksToRows()
    {
        // Only rows that can be included take the tree's state. A row's flag becomes true when its
        // relative path is in the tree's set of included paths, and false otherwise.
        var included = TreeManager.GetIncludedRelativePaths();
        foreach (var row in _rows)
        {
            if (!row.CanInclude) continue;
            row.SetIncludedQuietly(included.Contains(row.Item.RelativePath));
        }
    }

    public IReadOnlyList<MethodOption> Methods { get; }
    public IReadOnlyList<DeleteOption> DeleteOptions { get; }
    public IReadOnlyList<StatusFilter> StatusFilters { get; }

    public RelayCommand BrowseSourceCommand { get; }
    public RelayCommand BrowseTargetCommand { get; }
    public RelayCommand BrowseSafetyCommand { get; }
    public AsyncRelayCommand CompareCommand { get; }
    public RelayCommand PreviewCommand { get; }
    public RelayCommand BackCommand { get; }
    public RelayCommand<SummaryEntry> SelectRowsCommand { get; }
    public RelayCommand MarkAllCommand { get; }
    public RelayCommand UnmarkAllCommand { get; }
    public RelayCommand ExportPlanCommand { get; }
    public AsyncRelayCommand ExecuteCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand SwapSidesCommand { get; }
    public RelayCommand<string?> DropSourceCommand { get; }
    public RelayCommand<string?> DropTargetCommand { get; }
    public RelayCommand ShowAllCommand { get; }
    public RelayCommand ShowConflictsCommand { get; }
    public RelayCommand ShowErrorsCommand { get; }
    public RelayCommand NewProfileCommand { get; }
    public AsyncRelayCommand SaveProfileCommand { get; }
    public AsyncRelayCommand SaveComparisonProfileCommand { get; }
    public AsyncRelayCommand SaveComparisonProfileAsCommand { get; }
    public AsyncRelayCommand ManageProfilesCommand { get; }
    public AsyncRelayCommand ShowHomeCommand { get; }
    public RelayCommand ShowComparisonCommand { get; }
    public AsyncRelayCommand ShowSchedulesCommand { get; }
    public AsyncRelayCommand ShowHistoryCommand { get; }
    public RelayCommand ShowLogsCommand { get; }
    public AsyncRelayCommand ShowSettingsCommand { get; }
    public AsyncRelayCommand ShowFtpConnectionsCommand { get; }
    public AsyncRelayCommand ShowFtpTasksCommand { get; }
    public RelayCommand ExitCommand { get; }
    public RelayCommand OpenLogFolderCommand { get; }
    public RelayCommand AboutCommand { get; }

    // ---------- Settings ----------

    public string SourcePath
    {
        get => _sourcePath;
        // Every comparison setting goes through Config, so changing it after a comparison discards
        // the result and marks the profile dirty.
        set => Config(ref _sourcePath, value);
    }

    public string TargetPath
    {
        get => _targetPath;
        set => Config(ref _targetPath, value);
    }

    public MethodOption SelectedMethod
    {
        get => _method;
        set
        {
            // MethodDescription is computed from _method, so it is raised only when the method
            // really changed.
            if (Config(ref _method, value))
                OnPropertyChanged(nameof(MethodDescription));
        }
    }

    public string MethodDescription => _method.Description;

    public DeleteOption SelectedDeleteOption
    {
        get => _deleteOption;
        set => Config(ref _deleteOption, value);
    }

    public bool IncludeSubfolders
    {
        get => _includeSubfolders;
        set => Config(ref _includeSubfolders, value);
    }

    public bool VerifyByHash
    {
        get => _verifyByHash;
        set => Config(ref _verifyByHash, value);
    }

    public bool VerifyCopyByHash
    {
        get => _verifyCopyByHash;
        set => Config(ref _verifyCopyByHash, value);
    }

    public int ToleranceSeconds
    {
        get => _toleranceSeconds;
        // Negative values are stored as 0; for example, -5 becomes 0 before Config compares it
        // with the current value.
        set => Config(ref _toleranceSeconds, Math.Max(0, value));
    }

    public bool IncludeHidden
    {
        get => _includeHidden;
        set => Config(ref _includeHidden, value);
    }

    public bool IncludeSystem
    {
        get => _includeSystem;
        set => Config(ref _includeSystem, value);
    }

    public bool ContinueOnError
    {
        get => _continueOnError;
        set => Config(ref _continueOnError, value);
    }

    public bool BackupBeforeOverwrite
    {
        get => _backupBeforeOverwrite;
        set => Config(ref _backupBeforeOverwrite, value);
    }

    public string SafetyFolder
    {
        get => _safetyFolder;
        set => Config(ref _safetyFolder, value);
    }

    public string ExcludeText
    {
        get => _excludeText;
        set => Config(ref _excludeText, value);
    }

    public string IncludeText
    {
        get => _includeText;
        set => Config(ref _includeText, value);
    }

    public bool PreserveTimestamps
    {
        get => _preserveTimestamps;
        set => Config(ref _preserveTimestamps, value);
    }

    public bool PreserveAttributes
    {
        get => _preserveAttributes;
        set => Config(ref _preserveAttributes, value);
    }

    public bool ConfirmDeletes
    {
        get => _confirmDeletes;
        set => Config(ref _confirmDeletes, value);
    }

    public int MaxParallel
    {
        get => _maxParallel;
        // Values outside 0 to 32 are clamped; for example, 50 is stored as 32 and -1 as 0.
        set => Config(ref _maxParallel, Math.Clamp(value, 0, 32));
    }

    public string ProfileName
    {
        get => _profileName;
        set
        {
            // The name uses SetProperty rather than Config, so renaming marks the profile dirty
            // without discarding comparison results. It does so even while loading, which is why
            // LoadProfile and TrySaveProfileAsync reset IsDirty afterwards.
            if (SetProperty(ref _profileName, value))
            {
                IsDirty = true;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }
    }

    public bool IsDirty
    {
        get => _isDirty;
        private set
        {
            if (SetProperty(ref _isDirty, value))
                OnPropertyChanged(nameof(WindowTitle));
        }
    }

    /// <summary>
    /// For a dirty profile named Backup this reads "SyncManager — Backup *". A blank name shows
    /// "perfil sem nome".
    /// </summary>
    public string WindowTitle => "SyncManager — " + (string.IsNullOrWhiteSpace(_profileName) ? "perfil sem nome" : _profileName) + (_isDirty ? " *" : "");

    /// <summary>Setter for the comparison configuration: invalidates the previous results.</summary>
    private bool Config<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        // Returns false when the value did not change, so assigning the same value neither dirties
        // the profile nor discards results.
        if (!SetProperty(ref field, value, name)) return false;
        // While LoadProfile or ApplyDefaultsAsync fill the controls, the change is still raised
        // but the form stays clean and any result is kept.
        if (_loading) return true;

        IsDirty = true;
        // Results are not discarded while a comparison or execution is running. They are discarded
        // only when there is a result to lose.
        if (!IsBusy && _outcome is not null)
        {
            ClearResults();
            StatusMessage = "A configuração mudou: o plano anterior foi descartado. Clique em Comparar novamente.";
        }
        return true;
    }

    // ---------- State ----------

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // The busy flag drives IsIdle, the indeterminate progress bar and most command
            // CanExecute checks, so all of them are refreshed together.
            if (!SetProperty(ref _isBusy, value)) return;
            OnPropertyChanged(nameof(IsIdle));
            OnPropertyChanged(nameof(IsIndeterminate));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool IsIdle => !_isBusy;

    /// <summary>
    /// The main bar stays indeterminate during the comparison (no count to show yet).
    /// During the execution it is governed by <see cref="ProgressValue"/>.
    /// </summary>
    public bool IsIndeterminate => _isBusy && !_isExecuting;

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string CurrentFile
    {
        get => _currentFile;
        private set => SetProperty(ref _currentFile, value);
    }

    public double ProgressValue
    {
        get => _progressValue;
        private set => SetProperty(ref _progressValue, value);
    }

    public string ProgressText
    {
        get => _progressText;
        private set => SetProperty(ref _progressText, value);
    }

    public string ExecutionSummary
    {
        get => _executionSummary;
        private set => SetProperty(ref _executionSummary, value);
    }

    public int VisibleCount
    {
        get => _visibleCount;
        private set => SetProperty(ref _visibleCount, value);
    }

    /// <summary>
    /// Returns the full plan of the current outcome, not the effective plan with unchecked rows
    /// removed.
    /// </summary>
    public SyncPlan? CurrentPlan => _outcome?.Plan;
    public bool HasResults => _outcome is not null;
    public bool NoResults => _outcome is null;

    public bool BottomExpanded
    {
        get => _bottomExpanded;
        set => SetProperty(ref _bottomExpanded, value);
    }

    // ---------- Screens (wizard: Comparar → Planejar → Visualizar → Executar) ----------

    /// <summary>The main content area shows one screen at a time.</summary>
    public AppScreen CurrentScreen
    {
        get => _screen;
        private set
        {
            // All screen flags and navigation tags depend on _screen, so each one is raised after
            // a real change. Commands are requeried because some depend on Plan and the screen.
            if (!SetProperty(ref _screen, value)) return;
            foreach (var name in new[]
            {
                nameof(IsHomeScreen), nameof(IsComparisonScreen), nameof(IsPlanScreen), nameof(IsExecutionScreen),
                nameof(IsProfilesScreen), nameof(IsEditorScreen), nameof(IsSchedulesScreen), nameof(IsHistoryScreen), nameof(IsLogsScreen), nameof(IsSettingsScreen),
                nameof(IsFtpConnectionsScreen), nameof(IsFtpTasksScreen),
                nameof(HomeNavTag), nameof(ComparisonNavTag), nameof(ProfilesNavTag), nameof(SchedulesNavTag), nameof(HistoryNavTag), nameof(LogsNavTag), nameof(SettingsNavTag),
                nameof(FtpConnectionsNavTag), nameof(FtpTasksNavTag)
            })
                OnPropertyChanged(name);
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public bool IsHomeScreen => _screen == AppScreen.Home;
    public bool IsComparisonScreen => _screen == AppScreen.Comparison;
    public bool IsPlanScreen => _screen == AppScreen.Plan;
    public bool IsExecutionScreen => _screen == AppScreen.Execution;
    public bool IsProfilesScreen => _screen == AppScreen.Profiles;
    public bool IsEditorScreen => _screen == AppScreen.ProfileEditor;
    public bool IsSchedulesScreen => _screen == AppScreen.Schedules;
    public bool IsHistoryScreen => _screen == AppScreen.History;
    public bool IsLogsScreen => _screen == AppScreen.Logs;
    public bool IsSettingsScreen => _screen == AppScreen.Settings;
    public bool IsFtpConnectionsScreen => _screen == AppScreen.FtpConnections;
    public bool IsFtpTasksScreen => _screen == AppScreen.FtpTasks;

    public string HomeNavTag => _screen == AppScreen.Home ? "active" : "";
    /// <summary>
    /// The comparison, plan and execution screens are steps of one flow, so all three light the
    /// same navigation item.
    /// </summary>
    public string ComparisonNavTag => _screen is AppScreen.Comparison or AppScreen.Plan or AppScreen.Execution ? "active" : "";
    public string ProfilesNavTag => _screen is AppScreen.Profiles or AppScreen.ProfileEditor ? "active" : "";
    public string SchedulesNavTag => _screen == AppScreen.Schedules ? "active" : "";
    public string HistoryNavTag => _screen == AppScreen.History ? "active" : "";
    public string LogsNavTag => _screen == AppScreen.Logs ? "active" : "";
    public string SettingsNavTag => _screen == AppScreen.Settings ? "active" : "";
    public string FtpConnectionsNavTag => _screen == AppScreen.FtpConnections ? "active" : "";
    public string FtpTasksNavTag => _screen == AppScreen.FtpTasks ? "active" : "";

    /// <summary>Home screen (created on first use).</summary>
    public HomeViewModel Home
    {
        get
        {
            // Created once from the service provider; its events are subscribed only on that first
            // access, so handlers are never attached twice.
            if (_homePage is not null) return _homePage;
            _homePage = _services.GetRequiredService<HomeViewModel>();
            _homePage.NewComparisonRequested += () => GoTo(AppScreen.Comparison);
            _homePage.NewProfileRequested += () => NewProfile();
            _homePage.OpenProfilesRequested += () => ShowProfilesAsync();
            _homePage.OpenSchedulesRequested += () => ShowSchedulesAsync();
            _homePage.OpenHistoryRequested += () => ShowHistoryAsync();
            _homePage.OpenSettingsRequested += () => ShowSettingsAsync();
            _homePage.OpenFtpConnectionsRequested += () => ShowFtpConnectionsAsync();
            _homePage.OpenFtpTasksRequested += () => ShowFtpTasksAsync();
            _homePage.OpenLogsRequested += () => GoTo(AppScreen.Logs);
            // Executing from the home page follows the same path as the profile list: load,
            // compare, then show the plan preview. It does not execute directly.
            _homePage.ExecuteProfileRequested += p => HandleProfileRequestAsync(new ProfilesRequest(ProfilesAction.Execute, p));
            // Loads the profile, navigates and starts the comparison without awaiting it. No
            // discard confirmation is asked on this path.
            _homePage.CompareProfileRequested += p => { LoadProfile(p); GoTo(AppScreen.Comparison); CompareAsync(); };
            return _homePage;
        }
    }

    /// <summary>Perfis salvos: lista, novo, editar, agendar, comparar, executar.</summary>
    public ProfilesViewModel Profiles
    {
        get
        {
            if (_profilesPage is not null) return _profilesPage;
            _profilesPage = _services.GetRequiredService<ProfilesViewModel>();
            // Every action from the profile list goes through HandleProfileRequestAsync; the
            // returned task is not awaited.
            _profilesPage.ActionRequested += r => HandleProfileRequestAsync(r);
            return _profilesPage;
        }
    }

    /// <summary>Histórico de execuções.</summary>
    public HistoryViewModel History
    {
        get
        {
            if (_historyPage is not null) return _historyPage;
            _historyPage = _services.GetRequiredService<HistoryViewModel>();
            // A re-run is requested by profile id and resolved through RerunAsync.
            _historyPage.RerunRequested += id => RerunAsync(id);
            return _historyPage;
        }
    }

    private async Task RerunAsync(int profileId)
    {
        // The profile of a history entry may have been deleted since then; the null case is
        // reported and nothing is compared.
        var profile = await _profiles.GetAsync(profileId);
        if (profile is null)
        {
            _dialogs.ShowError("Executar novamente", "O perfil desta execução não existe mais.");
            return;
        }
        await HandleProfileRequestAsync(new ProfilesRequest(ProfilesAction.Execute, profile));
    }

    /// <summary>Configurações gerais.</summary>
    public SettingsViewModel Settings
    {
        get
        {
            if (_settingsPage is not null) return _settingsPage;
            _settingsPage = _services.GetRequiredService<SettingsViewModel>();
            // The log directory and database path are set once, when the page is first created.
            _settingsPage.LogDirectory = _log.LogDirectory;
            _settingsPage.DatabasePath = _services.GetRequiredService<SyncManager.Persistence.Database>().DatabasePath;
            // Saving general settings reloads _confirmBeforeExecute. The reload task is not
            // awaited.
            _settingsPage.Saved += () => { RefreshSettingsAsync(); StatusMessage = "Configurações salvas."; };
            return _settingsPage;
        }
    }

    /// <summary>FTP connections management.</summary>
    public FtpConnectionsViewModel FtpConnections
    {
        get
        {
            if (_ftpConnectionsPage is not null) return _ftpConnectionsPage;
            _ftpConnectionsPage = _services.GetRequiredService<FtpConnectionsViewModel>();
            return _ftpConnectionsPage;
        }
    }

    /// <summary>FTP tasks management.</summary>
    public FtpTasksViewModel FtpTasks
    {
        get
        {
            if (_ftpTasksPage is not null) return _ftpTasksPage;
            _ftpTasksPage = _services.GetRequiredService<FtpTasksViewModel>();
            return _ftpTasksPage;
        }
    }

    /// <summary>The profile editing screen. Non-null while <see cref="CurrentScreen"/> is the editor.</summary>
    public ProfileEditorViewModel? Editor
    {
        get => _editor;
        private set => SetProperty(ref _editor, value);
    }

    /// <summary>
    /// Navigates between screens. Leaving the editor asks for confirmation when there are unsaved changes.
    /// Returns true when the navigation happened.
    /// </summary>
    public bool GoTo(AppScreen screen)
    {
        // Navigating to the current screen counts as success and never asks for confirmation.
        if (screen == _screen) return true;
        // A prompt appears only when leaving the editor with unsaved edits. Declining keeps the
        // editor open and returns false, and every Show method then stops.
        if (_screen == AppScreen.ProfileEditor && Editor is { IsDirty: true } &&
            !_dialogs.Confirm("Alterações não salvas", "O perfil em edição tem alterações não salvas. Descartá-las?", isWarning: true))
            return false;

        CurrentScreen = screen;
        return true;
    }

    public Task ShowHomeAsync()
    {
        if (!GoTo(AppScreen.Home)) return Task.CompletedTask;
        return Home.LoadAsync();
    }

    public Task ShowProfilesAsync()
    {
        if (!GoTo(AppScreen.Profiles)) return Task.CompletedTask;
        // The profile list and the schedules screen share one ProfilesViewModel. TrackSchedule
        // tells it which of the two uses is active.
        Profiles.TrackSchedule = false;
        return Profiles.LoadAsync();
    }

    public async Task ShowSchedulesAsync()
    {
        if (!GoTo(AppScreen.Schedules)) return;
        Profiles.TrackSchedule = true;
        await Profiles.LoadAsync();

        // After the list loads, the schedule panel is filled for whichever profile the list has
        // selected, if any.
        if (Profiles.Selected is { } selected)
            await Profiles.Schedule.LoadAsync(selected.Profile);
    }

    public Task ShowHistoryAsync()
    {
        if (!GoTo(AppScreen.History)) return Task.CompletedTask;
        return History.LoadAsync();
    }

    public Task ShowSettingsAsync()
    {
        if (!GoTo(AppScreen.Settings)) return Task.CompletedTask;
        return Settings.LoadAsync();
    }

    public Task ShowFtpConnectionsAsync()
    {
        if (!GoTo(AppScreen.FtpConnections)) return Task.CompletedTask;
        return FtpConnections.LoadConnectionsAsync();
    }

    public Task ShowFtpTasksAsync()
    {
        if (!GoTo(AppScreen.FtpTasks)) return Task.CompletedTask;
        return FtpTasks.LoadTasksAsync();
    }

    private async Task RefreshSettingsAsync()
    {
        var settings = await _settings.LoadAsync();
        // Only the confirmation flag is taken from the settings here; the default exclude patterns
        // are applied elsewhere.
        _confirmBeforeExecute = settings.ConfirmBeforeExecute;
    }

    public async Task OpenEditorAsync(SyncProfile profile, EditorSection section = EditorSection.General)
    {
        // The editor screen is entered first; if leaving the current screen is refused, no editor
        // is created.
        if (!GoTo(AppScreen.ProfileEditor)) return;

        // A new editor instance is resolved for each opening, and its Closed event is wired before
        // it is shown.
        var editor = _services.GetRequiredService<ProfileEditorViewModel>();
        editor.Closed += async saved => await OnEditorClosedAsync(saved);
        Editor = editor;
        await editor.LoadAsync(profile, section);
    }

    /// <summary>
    /// Opens the profile editor in its own dialog window (with its own DataContext).
    /// </summary>
    public async Task OpenEditorWindowAsync(SyncProfile profile, EditorSection section = EditorSection.General)
    {
        var editor = _services.GetRequiredService<ProfileEditorViewModel>();
        // Loaded before the window is created, so the dialog opens with the profile already in
        // place.
        await editor.LoadAsync(profile, section);
        var window = new Views.ProfileWindow(editor);
        var owner = System.Windows.Application.Current?.MainWindow;
        // The owner is set only when a main window exists and is not this dialog itself.
        if (owner is not null && owner != window)
            window.Owner = owner;

        // A result counts when the dialog returns true or when the window reports Applied, even if
        // it was then closed another way.
        if (window.ShowDialog() == true || window.Applied)
        {
            var saved = window.ResultProfile;
            if (saved is not null)
            {
                StatusMessage = $"Perfil \"{saved.Name}\" salvo.";
                _log.Info("PROFILE SAVED", $"{saved.Name} (#{saved.Id})");
                // The form reloads only when the saved profile is the one being shown, or when the
                // form holds no stored profile. Loading also discards the current comparison.
                if (saved.Id == _profileId || _profileId == 0)
                    LoadProfile(saved);
            }
            // The profile list is reloaded because the name or the set of profiles may have
            // changed.
            await LoadAvailableProfilesAsync();
        }
    }

    private async Task OnEditorClosedAsync(SyncProfile? saved)
    {
        // The editor just closed: discard any unsaved edits silently
        // (otherwise the next GoTo would still ask for confirmation).
        Editor?.ForgetChanges();

        if (saved is not null)
        {
            StatusMessage = $"Perfil \"{saved.Name}\" salvo.";
            _log.Info("PROFILE SAVED", $"{saved.Name} (#{saved.Id})");
            // A profile saved during a comparison or run does not overwrite the form.
            if (saved.Id == _profileId && !IsBusy)
                LoadProfile(saved);
        }
        // Closing the editor always returns to the profile list, whether or not anything was
        // saved.
        await ShowProfilesAsync();
    }

    /// <summary>Actions raised by the profile list.</summary>
    public async Task HandleProfileRequestAsync(ProfilesRequest request)
    {
        // Cases other than New require a profile. A request with a null profile matches no case
        // and does nothing.
        switch (request.Action)
        {
            case ProfilesAction.New:
                {
                    var fresh = new SyncProfile { Name = "" };
                    // Start a new profile with the user-configured default exclude patterns.
                    fresh.ExcludePatterns = Lines((await _settings.LoadAsync()).DefaultExcludePatterns);
                    await OpenEditorAsync(fresh);
                    break;
                }
            case ProfilesAction.Edit when request.Profile is not null:
                await OpenEditorAsync(request.Profile);
                break;
            case ProfilesAction.Schedule when request.Profile is not null:
                // The schedules screen shows the profile selected in the shared list; the profile
                // carried by the request is not passed on.
                await ShowSchedulesAsync();
                break;
            case ProfilesAction.Compare when request.Profile is not null:
                // Unsaved edits to the current form must be confirmed before another profile
                // replaces them.
                if (!ConfirmDiscardChanges()) return;
                LoadProfile(request.Profile);
                GoTo(AppScreen.Comparison);
                await CompareAsync();
                break;
            case ProfilesAction.Execute when request.Profile is not null:
                if (!ConfirmDiscardChanges()) return;
                LoadProfile(request.Profile);
                GoTo(AppScreen.Comparison);
                await CompareAsync();
                // _outcome is still null when the comparison failed or was cancelled, so the
                // preview opens only after a successful comparison.
                if (_outcome is not null) ShowPlan();
                break;
        }
    }

    // ---------- Plan screen ----------

    /// <summary>Plan preview / editing screen (Visualizar plano). Non-null while <see cref="CurrentScreen"/> is <see cref="AppScreen.Plan"/>.</summary>
    public PlanPreviewViewModel? Plan
    {
        get => _plan;
        private set
        {
            // Export is enabled only while a plan preview exists, so commands are requeried when
            // it changes.
            if (SetProperty(ref _plan, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    private void ShowPlan()
    {
        if (_outcome is null) return;
        // The preview is built from the effective plan at this moment. Later checkbox changes do
        // not update an open preview.
        Plan = new PlanPreviewViewModel(EffectivePlan());
        CurrentScreen = AppScreen.Plan;
    }

    private void GoBack()
    {
        CurrentScreen = AppScreen.Comparison;
    }

    private void ExportPlan()
    {
        if (Plan is null) return;
        // The suggested file name carries the current local time in yyyyMMdd-HHmmss form, so
        // repeated exports get different names.
        var path = _dialogs.AskSaveFile(
            "Exportar lista do plano",
            $"plano-{DateTime.Now:yyyyMMdd-HHmmss}.csv",
            "Planilha CSV (*.csv)|*.csv");
        if (path is null) return;

        try
        {
            // UTF8Encoding(true) writes a byte order mark in front of the CSV text.
            File.WriteAllText(path, Plan.ToCsv(), new UTF8Encoding(true));
            _log.Info("PLAN EXPORTED", path);
            StatusMessage = "Lista exportada: " + path;
            _dialogs.ShowInfo("Exportar lista", $"{Plan.VisibleCount:N0} operações exportadas para:\n{path}");
        }
        catch (Exception ex)
        {
            _log.Error("PLAN EXPORT ERROR", ex.Message);
            _dialogs.ShowError("Não foi possível exportar a lista", ex.Message);
        }
    }

    // ---------- Filter / table ----------

    public string PlanSummaryText
    {
        get => _planSummaryText;
        private set => SetProperty(ref _planSummaryText, value);
    }
    private string _planSummaryText = "";

    /// <summary>
    /// The tab texts read counts cached by RaiseTabTexts, so they are raised only from there.
    /// </summary>
    public string ConflictsTabText => $"Conflitos ({_conflictsTab:N0})";
    public string ErrorsTabText => $"Erros ({_errorsTab:N0})";
    /// <summary>
    /// Empty until a comparison exists. Otherwise it shows the row count and the non-identical
    /// count, for example "1.234 itens (56 diferenças)" under the culture's N0 formatting.
    /// </summary>
    public string ItemsCountText => _outcome is null ? "" : $"{_rows.Count:N0} itens ({_differentCount:N0} diferenças)";

    public string AllTabTag => _statusFilter.Label == "Todos" ? "active" : "";
    public string ConflictsTabTag => _statusFilter.Label == "Conflitos" ? "active" : "";
    public string ErrorsTabTag => _statusFilter.Label == "Erros" ? "active" : "";

    /// <summary>
    /// First throws when no filter has the label, so every label passed here must match a
    /// StatusFilters entry exactly.
    /// </summary>
    private void SelectFilter(string label) =>
        SelectedStatusFilter = StatusFilters.First(f => f.Label == label);

    private void RaiseTabs()
    {
        OnPropertyChanged(nameof(AllTabTag));
        OnPropertyChanged(nameof(ConflictsTabTag));
        OnPropertyChanged(nameof(ErrorsTabTag));
    }

    public ICollectionView? RowsView
    {
        get => _rowsView;
        private set => SetProperty(ref _rowsView, value);
    }

    public StatusFilter SelectedStatusFilter
    {
        get => _statusFilter;
        set
        {
            // A new filter reapplies the view's Filter and updates the tab highlights.
            if (SetProperty(ref _statusFilter, value))
            {
                RefreshView();
                RaiseTabs();
            }
        }
    }

    public string Search
    {
        get => _search;
        set
        {
            // Every change to the search text refilters the whole view immediately.
            if (SetProperty(ref _search, value))
                RefreshView();
        }
    }

    /// <summary>
    /// Fully qualified call, used where plan or outcome state changes outside the IsBusy and
    /// CurrentScreen setters.
    /// </summary>
    private static void CommandManager_Invalidate() => System.Windows.Input.CommandManager.InvalidateRequerySuggested();

    public void SetSourceFromDrop(string folder) => SourcePath = folder;
    public void SetTargetFromDrop(string folder) => TargetPath = folder;

    private void Browse(bool source)
    {
        var current = source ? SourcePath : TargetPath;
        var folder = _dialogs.BrowseFolder(current, source ? "Selecione a pasta Source" : "Selecione a pasta Target");
        // A cancelled dialog returns null and leaves both paths unchanged.
        if (folder is null) return;
        if (source) SourcePath = folder; else TargetPath = folder;
    }

    /// <summary>
    /// Splits on CR and LF, trims each entry and drops empty ones. For example, "*.tmp\r\n\r\n
    /// bin\\ " gives "*.tmp" and "bin\\".
    /// </summary>
    private static List<string> Lines(string text) =>
        text.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    private SyncProfile BuildProfile()
    {
        // Start from the profile being edited so settings not exposed here are preserved.
        var p = _baseProfile.Clone();
        // Only the fields this screen shows are overwritten; all other settings come from the
        // cloned _baseProfile.
        Apply(p);
        return p;
    }

    private void Apply(SyncProfile p)
    {
        p.Id = _profileId;
        // A blank name is saved as "Comparação manual", and any other name is trimmed.
        p.Name = string.IsNullOrWhiteSpace(_profileName) ? "Comparação manual" : _profileName.Trim();
        p.SourcePath = SourcePath;
        p.TargetPath = TargetPath;
        p.Method = _method.Method;
        p.IncludeSubfolders = _includeSubfolders;
        p.PreserveTimestamps = _preserveTimestamps;
        p.PreserveAttributes = _preserveAttributes;
        p.VerifyContentByHash = _verifyByHash;
        p.VerifyCopyByHash = _verifyCopyByHash;
        p.TimestampToleranceSeconds = _toleranceSeconds;
        p.IncludeHidden = _includeHidden;
        p.IncludeSystem = _includeSystem;
        p.ContinueOnError = _continueOnError;
        p.ConfirmDeletes = _confirmDeletes;
        p.BackupBeforeOverwrite = _backupBeforeOverwrite;
        p.DeleteStrategy = _deleteOption.Strategy;
        // A blank safety folder becomes null rather than an empty string.
        p.SafetyFolderPath = string.IsNullOrWhiteSpace(_safetyFolder) ? null : _safetyFolder.Trim();
        p.ExcludePatterns = Lines(_excludeText);
        p.IncludePatterns = Lines(_includeText);
        p.MaxParallelFileOperations = _maxParallel;
        p.MassDeleteThreshold = _massDeleteThreshold;
    }

    // ---------- Profiles ----------

    public async Task ApplyDefaultsAsync()
    {
        // Loads the stored settings and applies the default exclude patterns, then reloads the
        // profile list and, when the home screen is showing, refreshes it.
        var settings = await _settings.LoadAsync();
        _confirmBeforeExecute = settings.ConfirmBeforeExecute;
        // The exclude text is set under _loading, so the defaults neither dirty the form nor
        // discard a comparison.
        _loading = true;
        try
        {
            ExcludeText = settings.DefaultExcludePatterns;
        }
        finally
        {
            _loading = false;
        }
        // Reset after the assignment, so the new-profile form starts clean.
        IsDirty = false;
        await LoadAvailableProfilesAsync();
        if (_screen == AppScreen.Home)
            await Home.LoadAsync();
    }

    public SyncProfile? SelectedProfileItem
    {
        get => _selectedProfileItem;
        set
        {
            // Picking a different profile loads it at once and discards the current results.
            // Reselecting the profile already loaded does nothing. No unsaved-changes prompt is
            // shown on this path.
            if (SetProperty(ref _selectedProfileItem, value) && value is not null && value.Id != _profileId)
                LoadProfile(value);
        }
    }

    public async Task LoadAvailableProfilesAsync()
    {
        try
        {
            var profiles = await _profiles.GetAllAsync();
            AvailableProfiles.Clear();
            foreach (var p in profiles) AvailableProfiles.Add(p);
            // Reselection writes the backing field, so rebuilding the list never reloads the
            // profile through the setter.
            _selectedProfileItem = AvailableProfiles.FirstOrDefault(p => p.Id == _profileId);
            OnPropertyChanged(nameof(SelectedProfileItem));
        }
        catch
        {
            // Keeps the form without profiles when the database is unavailable.
        }
    }

    private bool ConfirmDiscardChanges()
    {
        // No prompt when nothing changed, or when the form is unsaved, unnamed and has no source
        // path, since there is nothing worth keeping.
        if (!_isDirty) return true;
        if (_profileId == 0 && string.IsNullOrWhiteSpace(_profileName) && string.IsNullOrWhiteSpace(_sourcePath))
            return true;
        return _dialogs.Confirm("Alterações não salvas", "O perfil atual tem alterações não salvas. Descartá-las?", isWarning: true);
    }

    private void NewProfile()
    {
        // Declining keeps the current form. Otherwise an empty profile is loaded, and the default
        // patterns arrive after ApplyDefaultsAsync finishes its load, without being awaited here.
        if (!ConfirmDiscardChanges()) return;
        LoadProfile(new SyncProfile { Name = "" });
        _ = ApplyDefaultsAsync();
        StatusMessage = "Novo perfil. Informe o nome, as pastas e as opções, e use Arquivo › Salvar perfil.";
    }

    public void LoadProfile(SyncProfile p)
    {
        // A clone is kept as the base, so later BuildProfile calls cannot change the caller's
        // profile.
        _baseProfile = p.Clone();
        // Every setter below still raises its change for the controls, but Config skips the dirty
        // flag and result clearing while _loading is true. The finally block resets the flag even
        // if a setter throws.
        _loading = true;
        try
        {
            _profileId = p.Id;
            ProfileName = p.Name;
            SourcePath = p.SourcePath;
            TargetPath = p.TargetPath;
            SelectedMethod = Methods.FirstOrDefault(m => m.Method == p.Method) ?? Methods[0];
            // Unlike the method lookup there is no fallback: First throws when no delete option
            // matches the profile's strategy.
            SelectedDeleteOption = DeleteOptions.First(d => d.Strategy == p.DeleteStrategy);
            IncludeSubfolders = p.IncludeSubfolders;
            PreserveTimestamps = p.PreserveTimestamps;
            PreserveAttributes = p.PreserveAttributes;
            VerifyByHash = p.VerifyContentByHash;
            VerifyCopyByHash = p.VerifyCopyByHash;
            ToleranceSeconds = p.TimestampToleranceSeconds;
            IncludeHidden = p.IncludeHidden;
            IncludeSystem = p.IncludeSystem;
            ContinueOnError = p.ContinueOnError;
            ConfirmDeletes = p.ConfirmDeletes;
            BackupBeforeOverwrite = p.BackupBeforeOverwrite;
            SafetyFolder = p.SafetyFolderPath ?? "";
            ExcludeText = string.Join(Environment.NewLine, p.ExcludePatterns);
            IncludeText = string.Join(Environment.NewLine, p.IncludePatterns);
            MaxParallel = p.MaxParallelFileOperations;
            // No property exposes this value, so it is copied straight into the field.
            _massDeleteThreshold = p.MassDeleteThreshold;
        }
        finally
        {
            _loading = false;
        }

        // Points the profile selector at the loaded profile, if it is in the list, without going
        // through the setter.
        _selectedProfileItem = AvailableProfiles.FirstOrDefault(x => x.Id == p.Id);
        OnPropertyChanged(nameof(SelectedProfileItem));
        // A loaded profile always starts without a comparison, because the previous result was
        // built from other settings.
        ClearResults();
        // The ProfileName setter above marked the form dirty; this resets it once all fields are
        // in place.
        IsDirty = false;
        OnPropertyChanged(nameof(WindowTitle));
    }

    public Task SaveProfileAsync() => TrySaveProfileAsync();

    private async Task<bool> TrySaveProfileAsync()
    {
        // The name and both folder paths must be non-blank before anything is sent to the
        // repository.
        if (string.IsNullOrWhiteSpace(_profileName))
        {
            _dialogs.ShowError("Salvar perfil", "Informe o nome do perfil antes de salvar.");
            return false;
        }
        if (string.IsNullOrWhiteSpace(SourcePath) || string.IsNullOrWhiteSpace(TargetPath))
        {
            _dialogs.ShowError("Salvar perfil", "Informe as pastas Source e Target antes de salvar.");
            return false;
        }

        try
        {
            // The repository returns the stored profile. Its Id becomes the form's id, so the next
            // save updates this profile instead of adding one.
            var saved = await _profiles.SaveAsync(BuildProfile());
            _profileId = saved.Id;
            ProfileName = saved.Name;
            // Must come after the ProfileName assignment, whose setter marks the form dirty again.
            IsDirty = false;
            StatusMessage = $"Perfil \"{saved.Name}\" salvo.";
            _log.Info("PROFILE SAVED", $"{saved.Name} (#{saved.Id})");
            await LoadAvailableProfilesAsync();
            return true;
        }
        catch (DuplicateProfileNameException ex)
        {
            _dialogs.ShowError("Salvar perfil", ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            _log.Error("PROFILE SAVE ERROR", ex.Message);
            _dialogs.ShowError("Não foi possível salvar o perfil", ex.Message);
            return false;
        }
    }

    /// <summary>
    /// "Salvar comparação como perfil": persists the current source/target/method/options as a
    /// profile (asks for its name). Used to keep a comparison as a reusable profile.
    /// </summary>
    public async Task SaveComparisonAsProfileAsync(bool saveAsNew)
    {
        if (string.IsNullOrWhiteSpace(SourcePath) || string.IsNullOrWhiteSpace(TargetPath))
        {
            _dialogs.ShowError("Salvar perfil", "Informe as pastas de origem e de destino da comparação antes de salvar o perfil.");
            return;
        }

        var oldId = _profileId;
        var oldName = _profileName;
        // A name is asked for when saving as new, or when the form has no stored profile or no
        // name. Otherwise the current profile is saved as it is.
        if (saveAsNew || _profileId == 0 || string.IsNullOrWhiteSpace(_profileName))
        {
            // Save-as-new suggests the current name plus " (cópia)"; otherwise SuggestProfileName
            // builds a name from the folder names.
            var suggested = saveAsNew && !string.IsNullOrWhiteSpace(_profileName)
                ? _profileName + " (cópia)"
                : SuggestProfileName();
            var name = _dialogs.AskText(
                saveAsNew ? "Salvar como novo perfil" : "Salvar perfil",
                "Nome do perfil (ele guardará a origem, o destino e o método desta comparação):",
                suggested);
            if (string.IsNullOrWhiteSpace(name)) return;
            // With id 0 the profile is saved as a new one instead of overwriting the current one.
            if (saveAsNew) _profileId = 0;
            // The backing field is written directly, so this alone does not mark the form dirty;
            // the property change is raised by hand.
            _profileName = name.Trim();
            OnPropertyChanged(nameof(ProfileName));
        }

        // When validation or saving fails, the previous id and name are restored, so a failed
        // save-as-new does not detach the form from its profile.
        if (!await TrySaveProfileAsync())
        {
            // Keep the in-memory configuration (source/target/method) even without the named profile.
            _profileId = oldId;
            _profileName = oldName;
            OnPropertyChanged(nameof(ProfileName));
            OnPropertyChanged(nameof(WindowTitle));
        }
    }

    private string SuggestProfileName()
    {
        // Trailing slashes are trimmed before the last segment is taken; if that segment is empty,
        // the whole path is used. For example, "C:\Data\Photos\" gives "Photos".
        static string Leaf(string p) => System.IO.Path.GetFileName(p.TrimEnd('\\', '/')) is { Length: > 0 } n ? n : p;
        var src = string.IsNullOrWhiteSpace(SourcePath) ? "" : Leaf(SourcePath);
        var dst = string.IsNullOrWhiteSpace(TargetPath) ? "" : Leaf(TargetPath);
        // Both folders must give a name, as in "Photos → Backup"; otherwise the fallback "Novo
        // perfil" is used.
        return src.Length > 0 && dst.Length > 0 ? src + " → " + dst : "Novo perfil";
    }

    // ---------- Comparison → plan ----------

    public bool HasConflicts => ConflictCount > 0;
    /// <summary>
    /// Counted from the full plan, so unchecking a conflict row does not change this number.
    /// </summary>
    public int ConflictCount => _outcome?.Plan.ConflictCount ?? 0;

    public async Task CompareAsync()
    {
        // Earlier results go first, so a failed or cancelled comparison leaves no stale plan
        // behind.
        ClearResults();

        _cts = new CancellationTokenSource();
        // With _isExecuting false the progress bar stays indeterminate for the whole comparison.
        _isExecuting = false;
        IsBusy = true;
        ProgressValue = 0;
        ProgressText = "";
        StatusMessage = "Comparando...";

        try
        {
            try
            {
                var profile = BuildProfile();
                // Progress<T> posts to the synchronization context it was created on, so workflow
                // messages update StatusMessage on the UI thread.
                var progress = new Progress<string>(s => StatusMessage = s);
                var outcome = await _workflow.CompareAsync(profile, progress, _cts.Token);

                // Group the operations into rows off the dispatcher.
                StatusMessage = "Montando a lista...";
                // Grouping runs on the thread pool and touches no bound state. The rows are
                // assigned after the await, back on the UI thread.
                var rows = await Task.Run(() => GroupRows(outcome.Plan));

                // The outcome is stored only after grouping succeeds, so a failure before this
                // point leaves no half-built result.
                _outcome = outcome;
                // A fresh comparison brings back everything removed from the earlier list, so
                // FillRows filters nothing here.
                _removedFromList.Clear();
                FillRows(rows);
                ShowSummary();

                // Hierarchical tree build
                TreeManager.Build(outcome.Plan, rows);
                RaiseTreeChanged();

                // Raised last, after rows, summary and tree exist, so bindings that read
                // HasResults find them filled in.
                RaiseOutcomeChanged();
                // Message priority: a blocked plan first, then unresolved conflicts, then nothing
                // executable, and only then the ready message.
                StatusMessage = outcome.Plan.IsBlocked
                    ? "Plano BLOQUEADO: " + outcome.Plan.BlockedReason
                    : outcome.Plan.ConflictCount > 0
                        ? $"Comparação concluída com {outcome.Plan.ConflictCount:N0} conflito(s). Resolva-os (Manter Source/Target/ambos ou Ignorar) antes de executar."
                        : outcome.Plan.ExecutableCount == 0
                            ? "Comparação concluída. Nada a fazer com o método escolhido."
                            : "Comparação concluída. Use \"Visualizar plano\" para conferir e depois \"Executar\".";
            }
            catch (SyncValidationException ex)
            {
                StatusMessage = "Não foi possível comparar.";
                _dialogs.ShowError("Não foi possível comparar", ex.Message);
            }
            catch (OperationCanceledException)
            {
                StatusMessage = "Comparação cancelada.";
                _log.Warning("COMPARE CANCELLED");
            }
            catch (Exception ex)
            {
                StatusMessage = "Erro durante a comparação.";
                _log.Error("COMPARE ERROR", ex.Message);
                _dialogs.ShowError("Erro durante a comparação", ex.Message);
            }
        }
        finally
        {
            // IsBusy goes back to false even after an error, and the token source is disposed and
            // cleared so CancelCommand has nothing to cancel.
            IsBusy = false;
            _cts.Dispose();
            _cts = null;
        }
    }

    /// <summary>
    /// One row per path, grouping the plan operations. Runs off the dispatcher.
    /// </summary>
    private static List<ItemRow> GroupRows(SyncPlan plan) =>
        plan.Operations
            .GroupBy(o => o.RelativePath, StringComparer.OrdinalIgnoreCase)
            .Select(g => new ItemRow(g.ToList()))
            .ToList();

    /// <summary>Rebuilds the list for a fresh comparison result.</summary>
    private void FillRows(List<ItemRow> rows)
    {
        // Paths the user removed stay out when the whole list is rebuilt, for example by
        // UpdateRows after a mass change.
        if (_removedFromList.Count > 0)
            rows = rows.Where(r => !_removedFromList.Contains(r.Item.RelativePath)).ToList();

        _rows = new ObservableCollection<ItemRow>(rows);
        _rowByPath.Clear();
        foreach (var r in rows)
        {
            _rowByPath[r.Item.RelativePath] = r;
            // Every row gets the hook, so later checkbox changes reach OnRowIncludedChanged.
            r.IncludedChanged = _includedHook;
        }
        // The rows changed, so the cached effective plan is dropped.
        _effective = null;

        // The filter is checked each time the view refreshes, so changing the status filter or the
        // search only needs RefreshView.
        var view = new ListCollectionView(_rows) { Filter = o => Matches((ItemRow)o) };
        RowsView = view;
        VisibleCount = view.Count;
    }

    /// <summary>
    /// Applies a partial plan change to the list: only the touched paths are rebuilt
    /// from their plan operations.
    /// </summary>
    private void UpdateRows(IEnumerable<string> paths)
    {
        // Needs a current outcome; the rows are rebuilt from its latest plan.
        var plan = _outcome!.Plan;
        var wanted = new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase);

        // Too many paths at once (for example mass change): rebuild the whole list once.
        if (wanted.Count > 200)
        {
            FillRows(GroupRows(plan));
            ShowSummary();
            return;
        }

        // Only operations of the touched paths are grouped, keyed ignoring case like _rowByPath.
        var byPath = plan.Operations
            .Where(o => wanted.Contains(o.RelativePath))
            .GroupBy(o => o.RelativePath, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.OrdinalIgnoreCase);

        foreach (var path in wanted)
        {
            _rowByPath.TryGetValue(path, out var existing);

            // A path that was removed from the list, or has no operations left in the plan, loses
            // its row.
            if (_removedFromList.Contains(path) || !byPath.TryGetValue(path, out var ops))
            {
                if (existing is not null)
                {
                    _rows.Remove(existing);
                    _rowByPath.Remove(path);
                }
                continue;
            }

            // The replacement is a new ItemRow built from the current operations, so its check
            // state is whatever a new row starts with.
            var replacement = new ItemRow(ops) { IncludedChanged = _includedHook };
            _effective = null;

            if (existing is not null)
            {
                // Replaced at the same index, so the row keeps its place in the list.
                _rows[_rows.IndexOf(existing)] = replacement;
            }
            else
            {
                // A path that had no row is inserted by binary search on the relative path.
                InsertSorted(replacement);
            }
            _rowByPath[path] = replacement;
        }

        // One refresh after all edits, so the filter runs once for the whole batch.
        RefreshView();
    }

    /// <summary>Inserts keeping the base order (by path, ordinal ignoring case).</summary>
    private void InsertSorted(ItemRow row)
    {
        // Lower-bound binary search, ordinal and ignoring case. Inserting "b" into "a","c","d"
        // gives mid=1 ("c" is not less, hi=1), then mid=0 ("a" is less, lo=1), so it lands at
        // index 1. Equal paths go before existing ones.
        var lo = 0;
        var hi = _rows.Count;
        while (lo < hi)
        {
            var mid = (lo + hi) / 2;
            if (StringComparer.OrdinalIgnoreCase.Compare(_rows[mid].Item.RelativePath, row.Item.RelativePath) < 0)
                lo = mid + 1;
            else
                hi = mid;
        }
        _rows.Insert(lo, row);
    }

    private bool Matches(ItemRow r)
    {
        // A row is shown only if it passes the status filter and, when search text is set, its
        // path contains that text ignoring case.
        if (!_statusFilter.Predicate(r)) return false;
        if (_search.Length > 0 && !r.Item.RelativePath.Contains(_search, StringComparison.OrdinalIgnoreCase)) return false;
        return true;
    }

    private void RefreshView()
    {
        if (RowsView is null) return;
        RowsView.Refresh();
        // ICollectionView has no Count, so the filtered view is enumerated to count the visible
        // rows.
        VisibleCount = RowsView.Cast<object>().Count();
    }

    private void RaiseOutcomeChanged()
    {
        // Raises everything that reads _outcome and requeries commands after the outcome was
        // replaced.
        OnPropertyChanged(nameof(CurrentPlan));
        OnPropertyChanged(nameof(HasResults));
        OnPropertyChanged(nameof(NoResults));
        OnPropertyChanged(nameof(HasConflicts));
        OnPropertyChanged(nameof(ConflictCount));
        CommandManager_Invalidate();
    }

    private void ShowSummary()
    {
        ComparisonSummary.Clear();
        PlanSummary.Clear();
        Notices.Clear();

        if (_outcome is null)
        {
            RaiseTabTexts(0, 0, 0);
            return;
        }

        var plan = _outcome.Plan;
        // One counter per ComparisonStatus, indexed by its numeric value, so the enum values must
        // run 0..n-1 without gaps.
        var counts = new int[Enum.GetValues<ComparisonStatus>().Length];
        foreach (var row in _rows)
            counts[(int)row.Item.Status]++;

        int N(ComparisonStatus s) => counts[(int)s];
        void Add(string label, int n, Brush brush, string icon, Func<ItemRow, bool> select) =>
            ComparisonSummary.Add(new SummaryEntry(label, n.ToString("N0"), brush, icon, select));
        // Every row that is not Identical counts as a difference for the item count, including
        // errors and conflicts.
        int differentTotal = _rows.Count - N(ComparisonStatus.Identical);

        // Panel after a comparison: analyzed, identical, only-source/only-target,
        // newer-source/newer-target, different, conflicts, errors.
        Add("Analisados", _rows.Count, Presentation.Dark, "IconDocument", _ => true);
        Add("Iguais", N(ComparisonStatus.Identical), Presentation.Green, "IconCheck", Has(ComparisonStatus.Identical));
        Add("Só na origem", N(ComparisonStatus.SourceOnly), Presentation.Blue, "IconArrowRight", Has(ComparisonStatus.SourceOnly));
        Add("Só no destino", N(ComparisonStatus.TargetOnly), Presentation.Orange, "IconArrowLeft", Has(ComparisonStatus.TargetOnly));
        Add("Origem + nova", N(ComparisonStatus.SourceNewer), Presentation.Blue, "IconArrowUp", Has(ComparisonStatus.SourceNewer));
        Add("Destino + novo", N(ComparisonStatus.TargetNewer), Presentation.Purple, "IconArrowDown", Has(ComparisonStatus.TargetNewer));
        Add("Diferentes", N(ComparisonStatus.DifferentContent) + N(ComparisonStatus.DifferentSize), Presentation.Orange, "IconCompare",
            Has(ComparisonStatus.DifferentContent, ComparisonStatus.DifferentSize));
        // The conflict count comes from the plan, while the other counts come from the rows'
        // statuses.
        Add("Conflitos", plan.ConflictCount, Presentation.Red, "IconWarning", r => r.IsConflict || r.Item.Status == ComparisonStatus.Conflict);
        Add("Erros", N(ComparisonStatus.Error), Presentation.Red, "IconError", Has(ComparisonStatus.Error));

        // RefreshPlanPart clears and refills PlanSummary and Notices again, from the effective
        // plan.
        RefreshPlanPart();

        RaiseTabTexts(differentTotal, plan.ConflictCount, N(ComparisonStatus.Error));
    }

    /// <summary>
    /// Returns a selector matching any of the listed statuses; for example, Has(DifferentContent,
    /// DifferentSize) matches both kinds of difference.
    /// </summary>
    private static Func<ItemRow, bool> Has(params ComparisonStatus[] s) => r => Array.IndexOf(s, r.Item.Status) >= 0;

    public string IncludedText
    {
        get => _includedText;
        private set => SetProperty(ref _includedText, value);
    }
    private string _includedText = "";

    /// <summary>Plan with the unchecked item operations removed (the persisted plan is not touched).</summary>
    private SyncPlan EffectivePlan()
    {
        // Needs a current outcome. The cache holds while _effective is set and still derives from
        // this same plan instance.
        var fullPlan = _outcome!.Plan;
        if (_effective is null || !ReferenceEquals(_effectiveBase, fullPlan))
        {
            _effective = BuildEffectivePlan();
            _effectiveBase = fullPlan;
        }
        return _effective;
    }

    private SyncPlan BuildEffectivePlan()
    {
        var plan = _outcome!.Plan;
        HashSet<string>? excluded = null;
        foreach (var row in _rows)
        {
            if (row.CanInclude && !row.IsIncluded)
                (excluded ??= new HashSet<string>(StringComparer.OrdinalIgnoreCase)).Add(row.Item.RelativePath);
        }
        // With nothing unchecked, the full plan instance itself is returned.
        if (excluded is null) return plan;

        // A folder cannot be deleted while part of its content is kept: unchecking an
        // item also drops the folder deletes above it.
        var parents = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var rel in excluded)
        {
            // Walks up through each backslash. For "a\b\c.txt", 3 adds "a\b", then 1 adds "a",
            // then the search returns -1 and stops. A backslash at position 0 is not taken as a
            // parent.
            var i = rel.LastIndexOf('\\');
            while (i > 0)
            {
                parents.Add(rel[..i]);
                i = rel.LastIndexOf('\\', i - 1);
            }
        }
        foreach (var op in plan.Operations)
        {
            if (op.Type == SyncOperationType.DeleteDirectory && parents.Contains(op.RelativePath))
                excluded.Add(op.RelativePath);
        }
        // Every unchecked path, plus every folder delete above one, is taken out with this reason
        // text.
        return PlanEditor.RemoveFromPlan(plan, excluded, "Desmarcado por você (nada será feito)");
    }

    private void OnRowIncludedChanged(ItemRow row)
    {
        // A row without a matching tree node still updates the effective plan below.
        var node = TreeManager.FindByPath(row.Item.RelativePath);
        if (node is not null)
        {
            // The node is set quietly and only its immediate parent's check is recomputed from its
            // children.
            node.SetCheckedQuietly(row.IsIncluded);
            node.Parent?.UpdateCheckFromChildrenDirect();
            RaiseTreeChanged();
        }
        IncludeChanged();
    }

    private void IncludeChanged()
    {
        // Dropping the cache makes RefreshPlanPart rebuild the effective plan, and the requery
        // makes Execute see the new executable count.
        _effective = null;
        RefreshPlanPart();
        CommandManager_Invalidate();
    }

    /// <summary>Turns an included flag on/off for the given rows, without re-filtering per row.</summary>
    public void SetIncluded(IEnumerable<ItemRow> rows, bool value)
    {
        // Collects whether any row changed, so a batch recomputes the plan once, and not at all
        // when nothing changed.
        var changed = false;
        foreach (var row in rows)
            changed |= row.SetIncludedQuietly(value);
        if (changed) IncludeChanged();
    }

    public void SetAllIncluded(bool value)
    {
        SetIncluded(_rows, value);
    }

    /// <summary>Keeps only the given rows processed; unmarks every other executable row.</summary>
    public void IncludeOnly(IEnumerable<ItemRow> keep)
    {
        // Rows are matched by reference: a row counts as kept only if that same instance is in the
        // given set.
        var keepSet = new HashSet<ItemRow>(keep);
        var changed = false;
        foreach (var row in _rows)
            changed |= row.SetIncludedQuietly(keepSet.Contains(row));
        if (changed) IncludeChanged();
    }

    /// <summary>Recomputes the plan panel numbers (the comparison panel does not change).</summary>
    private void RefreshPlanPart()
    {
        PlanSummary.Clear();
        Notices.Clear();

        if (_outcome is null)
        {
            IncludedText = "";
            return;
        }

        // The panel shows the plan that would really run, with unchecked rows removed.
        var plan = EffectivePlan();
        PlanSummary.Add(new SummaryEntry("Copiar", plan.CopyCount.ToString("N0"),
            Presentation.Green, "IconCopy",
            r => r.Operations.Any(o => o.Type == SyncOperationType.Copy)));

        PlanSummary.Add(new SummaryEntry("Atualizar", plan.UpdateCount.ToString("N0"),
            Presentation.Blue, "IconSync",
            r => r.Operations.Any(o => o.Type == SyncOperationType.Update)));
        PlanSummary.Add(new SummaryEntry("Excluir", plan.DeleteCount.ToString("N0"),
            Presentation.Red, "IconDelete",
            r => r.Operations.Any(o => o.Type is SyncOperationType.Delete or SyncOperationType.DeleteDirectory)));
        // Rows that cannot be included, excluding conflicts and errors, which have their own
        // summary entries.
        PlanSummary.Add(new SummaryEntry("Ignorar", plan.SkipCount.ToString("N0"),
            Presentation.Gray, "IconBlock",
            r => !r.CanInclude && !r.IsConflict && r.Item.Status != ComparisonStatus.Error));

        PlanSummaryText = "Dados a transferir: " + Presentation.Bytes(plan.TotalBytes);

        // Marked (included) executable rows.
        int executableRows = 0, marked = 0;
        foreach (var row in _rows)
        {
            if (!row.CanInclude) continue;
            executableRows++;
            if (row.IsIncluded) marked++;
        }
        IncludedText = executableRows == 0 ? "" : $"Marcados: {marked:N0} de {executableRows:N0}";

        // Notices list plan warnings first, then the count of newer target files that will be
        // overwritten, removed and unchecked items, and the block reason last.
        foreach (var notice in plan.Warnings)
            Notices.Add(notice);

        if (plan.OverwritesNewerTargetCount > 0)
            Notices.Add($"{plan.OverwritesNewerTargetCount:N0} arquivo(s) mais NOVOS no destino serão SOBRESCRITOS.");

        if (_removedFromList.Count > 0)
            Notices.Add($"{_removedFromList.Count:N0} item(ns) removidos da lista (não serão alterados nesta execução).");

        if (marked < executableRows)
            Notices.Add($"{executableRows - marked:N0} item(ns) desmarcados: ficam de fora desta execução (continuam na lista).");

        if (plan.IsBlocked)
            Notices.Add("BLOQUEADO: " + plan.BlockedReason);
    }

    /// <summary>Raised so the view selects the rows of the summary clicked by the user.</summary>
    public event Action<IReadOnlyList<ItemRow>>? SelectRowsRequested;

    private void SelectRowsOf(SummaryEntry? entry)
    {
        // No action without a selector or without rows.
        if (entry?.Select is null || _rows.Count == 0) return;

        // Selects ALL items of that type (resets the filter/search so nothing hides them).
        if (_statusFilter.Label != "Todos") SelectFilter("Todos");
        if (_search.Length > 0) Search = "";

        // Matches run over all rows, not just the visible ones, because the filter and search were
        // reset above.
        var selected = _rows.Where(entry.Select).ToList();
        SelectRowsRequested?.Invoke(selected);
        StatusMessage = selected.Count == 0
            ? $"Nenhum item em \"{entry.Label}\"."
            : $"{selected.Count:N0} item(ns) selecionado(s): {entry.Label}. Marque/desmarque, copie com as setas ou use o clique direito.";
    }

    /// <summary>
    /// Cached count of non-identical rows for ItemsCountText, set by RaiseTabTexts.
    /// </summary>
    private int _differentCount;

    private void RaiseTabTexts(int different, int conflicts, int errors)
    {
        // The counts are cached and the three texts raised together, so the tabs and the item line
        // stay consistent.
        _differentCount = different;
        _conflictsTab = conflicts;
        _errorsTab = errors;
        OnPropertyChanged(nameof(ConflictsTabText));
        OnPropertyChanged(nameof(ErrorsTabText));
        OnPropertyChanged(nameof(ItemsCountText));
    }

    private void ClearResults()
    {
        // _outcome is cleared first, so every property raised below already reads the empty state.
        _outcome = null;
        _effective = null;
        Plan = null;
        // The preview cannot stay open without a plan, so the plan screen falls back to the
        // comparison screen.
        if (CurrentScreen == AppScreen.Plan)
            CurrentScreen = AppScreen.Comparison;
        _removedFromList.Clear();
        _rowByPath.Clear();

        // A new empty collection rather than Clear, matching how FillRows replaces _rows. The old
        // RowsView is dropped next.
        _rows = new ObservableCollection<ItemRow>();
        // Only the tree's flat visible rows are emptied here; the tree is rebuilt by the next
        // comparison.
        TreeManager.FlatVisibleRows.Clear();
        RaiseTreeChanged();
        RowsView = null;
        VisibleCount = 0;
        ComparisonSummary.Clear();
        Notices.Clear();
        PlanSummary.Clear();
        RaiseTabTexts(0, 0, 0);

        ExecutionSummary = "";
        CurrentFile = "";
        ProgressValue = 0;
        ProgressText = "";

        OnPropertyChanged(nameof(CurrentPlan));
        OnPropertyChanged(nameof(HasResults));
        OnPropertyChanged(nameof(NoResults));
        OnPropertyChanged(nameof(HasConflicts));
        OnPropertyChanged(nameof(ConflictCount));
        CommandManager_Invalidate();
    }

    /// <summary>
    /// Clears the fields of the current profile (local only — saved profiles are not
    /// changed; use "Salvar perfil" to persist a cleared profile).
    /// </summary>
    public void ClearProfileData()
    {
        // Unsaved edits need confirmation. Only the id, name, folders and method are reset; other
        // options and _baseProfile stay as they were.
        if (IsDirty && !ConfirmDiscardChanges()) return;

        _profileId = 0;
        _profileName = "";
        _selectedProfileItem = null;
        SourcePath = "";
        TargetPath = "";
        // Falls back to the first method when ReplicationAugment is not in the catalog.
        SelectedMethod = Methods.FirstOrDefault(m => m.Method == SyncMethod.ReplicationAugment) ?? Methods[0];
        ClearResults();
        // The setters above went through Config and marked the form dirty, so it is reset here.
        IsDirty = false;
        OnPropertyChanged(nameof(ProfileName));
        OnPropertyChanged(nameof(SelectedProfileItem));
        OnPropertyChanged(nameof(WindowTitle));
        StatusMessage = "Dados de perfil limpos.";
    }

    /// <summary>
    /// Prepares an explicit resolution for the selected conflicts. No copy is made
    /// here: the plan stays as a preview and <see cref="ExecuteAsync"/> is the only
    /// thing that alters the filesystem.
    /// </summary>
    public void ResolveSelection(IReadOnlyList<ItemRow> selected, ConflictResolution resolution)
    {
        // Ignored while busy or without a comparison; nothing in here touches the file system.
        if (IsBusy || _outcome is null) return;

        // Only selected conflict rows count, each path once ignoring case; other selected rows are
        // left alone.
        var paths = selected
            .Where(r => r.IsConflict)
            .Select(r => r.Item.RelativePath)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (paths.Count == 0)
        {
            _dialogs.ShowInfo(
                "Nenhum conflito selecionado",
                "Selecione linhas com status Conflito. Dica: filtre por \"Conflitos\" e use Ctrl+A para selecionar todos.");
            return;
        }

        // PlanEditor returns a new plan, and the outcome record is replaced with a copy holding
        // it, so the cache check in EffectivePlan sees a new instance.
        var newPlan = PlanEditor.ResolveConflicts(_outcome.Plan, paths, resolution, DateTime.Now);
        _outcome = _outcome with { Plan = newPlan };

        // Only the resolved paths are rebuilt in the list, then the summaries and
        // outcome-dependent properties.
        UpdateRows(paths);
        ShowSummary();
        RaiseOutcomeChanged();

        var pathSet = new HashSet<string>(paths, StringComparer.OrdinalIgnoreCase);
        // File × folder conflicts stay conflicts whatever is chosen; they are counted separately, so they are not
        // reported as resolved.
        var blocked = _outcome.Plan.Operations.Count(o => o.Type == SyncOperationType.Conflict && pathSet.Contains(o.RelativePath));

        var descr = resolution switch
        {
            ConflictResolution.KeepSource => "manter o Source",
            ConflictResolution.KeepTarget => "manter o Target",
            ConflictResolution.KeepBoth => "manter ambos",
            _ => "ignorar"
        };

        StatusMessage =
            $"{paths.Count - blocked:N0} conflito(s) resolvidos no plano ({descr}). Nada foi executado ainda: use Visualizar plano e Executar." +
            (blocked > 0 ? $" {blocked:N0} conflito(s) de tipo (arquivo × pasta) só podem ser ignorados." : "");
    }

    /// <summary>Copies the selected rows to the other side (Source→Target / Target→Source).</summary>
    public async Task CopySelectionAsync(IReadOnlyList<ItemRow> selected, FileSide from)
    {
        if (IsBusy || _outcome is null || selected.Count == 0) return;

        var fromName = from == FileSide.Source ? "Source" : "Target";
        var toName = from == FileSide.Source ? "Target" : "Source";

        // CopyItems builds a separate plan for only these items; the comparison's own plan is not
        // changed here.
        var result = PlanEditor.CopyItems(_outcome.Plan, selected.Select(r => r.Item), from);
        // When nothing can be copied, up to eight non-applicable entries are listed, followed by
        // the count of the rest.
        if (result.Plan.ExecutableCount == 0)
        {
            _dialogs.ShowInfo(
                "Nada para copiar do " + fromName + " para o " + toName,
                $"Nenhum dos {selected.Count:N0} item(ns) selecionado(s) pode ser copiado nesse sentido:\n\n" +
                string.Join("\n", result.NotApplicable.Take(8)) +
                (result.NotApplicable.Count > 8 ? $"\n... e mais {result.NotApplicable.Count - 8:N0}" : ""));
            return;
        }

        var total = result.Plan.ExecutableCount;
        // Confirmation is asked only for overwrites or more than 100 operations; for example, 40
        // new files with no overwrite are copied without a prompt.
        if (result.Overwrites > 0 || total > 100)
        {
            var warn = new StringBuilder();
            warn.AppendLine($"Copiar {total:N0} item(ns) do {fromName} para o {toName}?");
            warn.AppendLine();
            if (result.Overwrites > 0)
            {
                warn.AppendLine($"• {result.Overwrites:N0} arquivo(s) que já existem no {toName} serão SOBRESCRITOS" +
                    (_outcome.Profile.BackupBeforeOverwrite ? " (a versão anterior vai para a pasta de segurança)." : " (sem cópia de segurança)."));
            }
            if (result.OverwritesNewer > 0)
                warn.AppendLine($"• {result.OverwritesNewer:N0} deles são MAIS NOVOS no {toName} do que no {fromName}.");
            if (result.NotApplicable.Count > 0)
                warn.AppendLine($"• {result.NotApplicable.Count:N0} item(ns) selecionado(s) não se aplicam e serão ignorados.");

            if (!_dialogs.Confirm("Copiar " + (from == FileSide.Source ? "→" : "←"), warn.ToString().TrimEnd(),
                    isWarning: result.Overwrites > 0))
                return;
        }

        // Runs the side plan; the paths of its operations are refreshed afterwards.
        await RunManualAsync(result.Plan, result.Plan.Operations.Select(o => o.RelativePath), "Cópia " + fromName + " → " + toName);
    }

    /// <summary>Deletes the selected rows from the side(s) chosen by the user.</summary>
    public async Task DeleteSelectionAsync(IReadOnlyList<ItemRow> selected)
    {
        if (IsBusy || _outcome is null || selected.Count == 0) return;
        var profile = _outcome.Profile;

        // The dialog is told which sides have items, how deletes are handled under the profile's
        // strategy, and the first selected path.
        var choice = _dialogs.AskDeleteChoice(new DeleteChoiceRequest(
            SelectedCount: selected.Count,
            HasSourceItems: selected.Any(r => r.Item.SourceExists),
            HasTargetItems: selected.Any(r => r.Item.TargetExists),
            StrategyText: DeleteStrategyText(profile.DeleteStrategy),
            FirstPath: selected[0].Item.RelativePath));

        var paths = selected.Select(r => r.Item.RelativePath).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        switch (choice)
        {
            case DeleteChoice.Cancel:
                return;
            // Removal only changes the plan and the list: the paths are recorded in
            // _removedFromList, their rows are dropped and the tree is rebuilt from the remaining
            // rows.
            case DeleteChoice.RemoveFromList:
                _outcome = _outcome with { Plan = PlanEditor.RemoveFromPlan(_outcome.Plan, paths, "Removido da lista por você (nada será feito)") };
                foreach (var p in paths) _removedFromList.Add(p);
                UpdateRows(paths);
                ShowSummary();
                TreeManager.Build(_outcome.Plan, _rows);
                RaiseTreeChanged();
                RaiseOutcomeChanged();
                StatusMessage = $"{paths.Count:N0} item(ns) removidos da lista. Nenhum arquivo foi alterado e eles não serão tocados na execução.";
                return;
        }

        var fromSource = choice is DeleteChoice.DeleteSource or DeleteChoice.DeleteBoth;
        var fromTarget = choice is DeleteChoice.DeleteTarget or DeleteChoice.DeleteBoth;
        // Builds a separate delete plan for the chosen sides. Items that do not exist on a chosen
        // side are returned as not applicable.
        var deleteResult = PlanEditor.DeleteItems(_outcome.Plan, selected.Select(r => r.Item), fromSource, fromTarget);
        if (deleteResult.Plan.ExecutableCount == 0)
        {
            _dialogs.ShowInfo("Nada para excluir", "Nenhum dos itens selecionados existe no(s) lado(s) escolhido(s):\n\n" +
                string.Join("\n", deleteResult.NotApplicable.Take(8)));
            return;
        }

        var where = fromSource && fromTarget ? "do Source E do Target" : fromSource ? "do Source" : "do Target";
        // A physical delete always asks for confirmation, naming the sides and what the delete
        // strategy does with the files.
        if (!_dialogs.Confirm(
                "Excluir fisicamente",
                $"Excluir {deleteResult.Plan.ExecutableCount:N0} item(ns) {where}?\n\n" +
                $"{deleteResult.Plan.DeleteCount:N0} exclusão(ões) {DeleteStrategyText(profile.DeleteStrategy)}.",
                isWarning: true))
            return;

        await RunManualAsync(deleteResult.Plan, deleteResult.Plan.Operations.Select(o => o.RelativePath), "Exclusão");
    }

    /// <summary>
    /// Any strategy other than recycle bin or safety folder is described as permanent deletion.
    /// </summary>
    private static string DeleteStrategyText(DeleteStrategy s) => s switch
    {
        DeleteStrategy.RecycleBin => "vão para a Lixeira",
        DeleteStrategy.SafetyFolder => "vão para a pasta de segurança (recuperáveis)",
        _ => "serão EXCLUÍDOS PERMANENTEMENTE (sem recuperação)"
    };

    private async Task RunManualAsync(SyncPlan manualPlan, IEnumerable<string> paths, string title)
    {
        // The current outcome is captured before the run; its profile is used to execute the
        // manual plan and to refresh the affected paths afterwards.
        var outcome = _outcome!;
        var affectedPaths = paths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        _cts = new CancellationTokenSource();
        // _isExecuting makes the progress bar determinate. The screen is not switched, so
        // OnProgress does not forward progress to the execution page.
        _isExecuting = true;
        IsBusy = true;
        ExecutionSummary = "";
        ProgressValue = 0;
        StatusMessage = title + "...";

        try
        {
            // Only the manual plan runs, inside a copy of the outcome; the comparison's own plan
            // is not passed to the workflow.
            var result = await _workflow.ExecuteAsync(
                outcome with { Plan = manualPlan },
                new Progress<ExecutionProgress>(OnProgress),
                _cts.Token);

            ExecutionSummary = BuildExecutionSummary(result);
            BottomExpanded = true;
            StatusMessage = title + ": " + Presentation.StatusName(result.Status) + ".";
            if (result.Status == ExecutionStatus.Failed)
                _dialogs.ShowError(title + " interrompida(o)", result.Message ?? "A operação falhou.");

            // Re-reads ONLY the affected paths: unchanged items keep their status
            // and the sync plan stays intact.
            _outcome = await _workflow.RefreshItemsAsync(outcome, affectedPaths);
            UpdateRows(affectedPaths);
            ShowSummary();
            // The tree is rebuilt from the updated rows, so refreshed items show their new status
            // there too.
            TreeManager.Build(_outcome.Plan, _rows);
            RaiseTreeChanged();
            RaiseOutcomeChanged();
        }
        catch (ProfileBusyException ex)
        {
            StatusMessage = "O perfil já está em execução.";
            _dialogs.ShowError("Perfil em execução", ex.Message);
        }
        catch (Exception ex)
        {
            _log.Error("MANUAL OPERATION ERROR", ex.ToString());
            StatusMessage = "Erro inesperado.";
            _dialogs.ShowError("Erro inesperado", ex.Message);
        }
        finally
        {
            IsBusy = false;
            _isExecuting = false;
            // The null-conditional dispose also tolerates a source that was already cleared.
            _cts?.Dispose();
            _cts = null;
        }
    }

    public async Task CopySelectionTreeAsync(IReadOnlyList<ComparisonTreeNode> nodes, FileSide from)
    {
        // Only file nodes that carry an item are used. Files are mapped to their rows by path, and
        // those without a row are skipped.
        var items = nodes.Where(n => !n.IsDirectory && n.Item is not null).Select(n => n.Item!).ToList();
        if (items.Count == 0) return;
        var rows = items.Select(i => _rowByPath.GetValueOrDefault(i.RelativePath)).Where(r => r is not null).Cast<ItemRow>().ToList();
        if (rows.Count > 0)
            await CopySelectionAsync(rows, from);
    }

    public async Task DeleteSelectionTreeAsync(IReadOnlyList<ComparisonTreeNode> nodes)
    {
        var items = nodes.Where(n => !n.IsDirectory && n.Item is not null).Select(n => n.Item!).ToList();
        if (items.Count == 0) return;
        var rows = items.Select(i => _rowByPath.GetValueOrDefault(i.RelativePath)).Where(r => r is not null).Cast<ItemRow>().ToList();
        if (rows.Count > 0)
            await DeleteSelectionAsync(rows);
    }

    public void ResolveSelectionTree(IReadOnlyList<ComparisonTreeNode> nodes, ConflictResolution resolution)
    {
        var items = nodes.Where(n => !n.IsDirectory && n.Item is not null).Select(n => n.Item!).ToList();
        if (items.Count == 0) return;
        var rows = items.Select(i => _rowByPath.GetValueOrDefault(i.RelativePath)).Where(r => r is not null).Cast<ItemRow>().ToList();
        if (rows.Count > 0)
        {
            ResolveSelection(rows, resolution);
            if (_outcome is not null)
            {
                // ResolveSelection does not touch the tree, so the tree is rebuilt here after the
                // plan changed.
                TreeManager.Build(_outcome.Plan, _rows);
                RaiseTreeChanged();
            }
        }
    }

    public void SetIncludedTree(IReadOnlyList<ComparisonTreeNode> nodes, bool isChecked)
    {
        // Goes through each node's IsChecked setter, unlike IncludeOnlyTree, which sets nodes
        // quietly and synchronises once at the end.
        foreach (var node in nodes)
            node.IsChecked = isChecked;
    }

    public void IncludeOnlyTree(IReadOnlyList<ComparisonTreeNode> nodes)
    {
        // Only file paths from the selection are kept; a selected folder adds no path of its own.
        var keep = new HashSet<string>(nodes.Where(n => !n.IsDirectory).Select(n => n.RelativePath), StringComparer.OrdinalIgnoreCase);

        // Set the leaves quietly first, then recompute the folders bottom-up.
        foreach (var leaf in TreeManager.AllNodes)
        {
            // Leaves that cannot be included keep their state.
            if (leaf.IsDirectory || !leaf.CanInclude) continue;
            leaf.SetCheckedQuietly(keep.Contains(leaf.RelativePath));
        }
        // Deepest folders are recomputed first, so each folder sees its children's final state;
        // depth 3 is settled before depth 2.
        foreach (var folder in TreeManager.AllNodes
                     .Where(n => n.IsDirectory)
                     .OrderByDescending(n => n.Depth))
        {
            folder.UpdateCheckFromChildrenDirect();
        }

        // Afterwards the rows, tree counters and effective plan are updated once for the whole
        // change.
        SyncTreeChecksToRows();
        RaiseTreeChanged();
        IncludeChanged();
    }

    /// <summary>Executes the plan and asks for confirmation only when there is something destructive.</summary>
    public async Task ExecuteAsync()
    {
        // Needs a current outcome; the effective plan, without unchecked rows, is the one that
        // runs.
        var profile = _outcome!.Profile;
        var plan = EffectivePlan();

        var details = new StringBuilder();
        details.AppendLine($"Método: {Presentation.MethodName(plan.Method)}");
        details.AppendLine($"Copiar: {plan.CopyCount:N0}    Atualizar: {plan.UpdateCount:N0}    Excluir: {plan.DeleteCount:N0}");
        details.AppendLine($"Dados a transferir: {Presentation.Bytes(plan.TotalBytes)}");
        details.AppendLine();
        if (plan.DeleteAtTargetCount > 0) details.AppendLine($"• {plan.DeleteAtTargetCount:N0} item(ns) do Target {DeleteStrategyText(profile.DeleteStrategy)}.");
        if (plan.DeleteAtSourceCount > 0) details.AppendLine($"• {plan.DeleteAtSourceCount:N0} item(ns) do SOURCE {DeleteStrategyText(profile.DeleteStrategy)}.");
        if (plan.OverwritesNewerTargetCount > 0) details.AppendLine($"• {plan.OverwritesNewerTargetCount:N0} arquivo(s) MAIS NOVOS no destino serão sobrescritos.");
        if (plan.UpdateCount > 0 && profile.BackupBeforeOverwrite) details.AppendLine("• Versões anteriores sobrescritas serão guardadas na pasta de segurança.");
        if (plan.ConflictCount > 0) details.AppendLine($"• {plan.ConflictCount:N0} conflito(s) NÃO serão alterados.");
        details.AppendLine();
        details.Append("Deseja executar?");

        // Destructive plans follow the profile's ConfirmDeletes setting; other plans follow the
        // global setting. A plan with no destructive operations may run without any dialog.
        var needsConfirmation = plan.HasDestructiveOperations ? profile.ConfirmDeletes : _confirmBeforeExecute;
        if (needsConfirmation && !_dialogs.Confirm("Confirmar execução", details.ToString(), isWarning: plan.HasDestructiveOperations))
            return;

        // The mass-delete prompt is asked even when the normal confirmation is turned off.
        if (plan.RequiresStrongConfirmation)
        {
            var sure = _dialogs.Confirm(
                "ATENÇÃO — exclusão em massa",
                $"Este plano exclui {plan.DeleteCount:N0} de {plan.TargetEntryCount:N0} itens do Target ({plan.DeleteRatio:P0}).\n\n" +
                "Isso é muito acima do normal e pode indicar Source errado, filtro incorreto ou pasta de rede desconectada.\n\n" +
                "Tem certeza de que deseja continuar?",
                isWarning: true);
            if (!sure) return;
        }

        _cts = new CancellationTokenSource();
        _isExecuting = true;
        IsBusy = true;
        ExecutionSummary = "";
        ProgressValue = 0;
        StatusMessage = "Executando...";
        // The execution page is started and shown before running, so OnProgress forwards updates
        // to it.
        Execution.Begin(ProfileName, plan);
        CurrentScreen = AppScreen.Execution;

        var progress = new Progress<ExecutionProgress>(OnProgress);

        try
        {
            var result = await _workflow.ExecuteAsync(_outcome! with { Plan = plan }, progress, _cts.Token);
            Execution.Finish(result);
            ExecutionSummary = BuildExecutionSummary(result);
            BottomExpanded = true;
            // Set to 100 only on success; otherwise the bar keeps the last reported value.
            ProgressValue = result.Status == ExecutionStatus.Success ? 100 : ProgressValue;
            StatusMessage = Presentation.StatusName(result.Status) + ". Clique em Comparar para atualizar a lista.";

            if (result.Status == ExecutionStatus.Failed)
                _dialogs.ShowError("Execução interrompida", result.Message ?? "A execução falhou.");

            // The plan was executed: clear it so it cannot be executed again; the user
            // compares again to refresh the list.
            _outcome = null;
            Plan = null;
            CommandManager_Invalidate();
        }
        catch (ProfileBusyException ex)
        {
            Execution.Fail(ex.Message);
            StatusMessage = "O perfil já está em execução.";
            _dialogs.ShowError(
                "Perfil em execução",
                ex.Message + "\n\nUma tarefa agendada (ou outra janela) está executando este perfil agora. Aguarde terminar e compare novamente.");
        }
        catch (Exception ex)
        {
            _log.Error("EXECUTION ERROR", ex.ToString());
            StatusMessage = "Erro inesperado durante a execução.";
            Execution.Fail(ex.Message);
            _dialogs.ShowError("Erro inesperado durante a execução", ex.Message);
            // The plan may be stale now: do not offer to execute it again.
            _outcome = null;
        }
        finally
        {
            IsBusy = false;
            _isExecuting = false;
            _cts?.Dispose();
            _cts = null;
        }
    }

    private void OnProgress(ExecutionProgress p)
    {
        // The execution page gets updates only while it is on screen; the status bar fields always
        // do.
        if (CurrentScreen == AppScreen.Execution)
            Execution.Update(p);
        // Fraction runs from 0 to 1; for example, 0.25 shows as 25 on the bar.
        ProgressValue = p.Fraction * 100;
        CurrentFile = p.CurrentFile ?? "";
        ProgressText = $"{p.CompletedOperations:N0} / {p.TotalOperations:N0} operações  •  {Presentation.Bytes(p.BytesProcessed)} / {Presentation.Bytes(p.TotalBytes)}  •  {Presentation.Bytes((long)p.BytesPerSecond)}/s  •  {p.Elapsed:hh\\:mm\\:ss}";
    }

    private static string BuildExecutionSummary(ExecutionResult r)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"Resultado: {Presentation.StatusName(r.Status)}");
        if (r.Message is not null)
            sb.AppendLine(r.Message);
        sb.AppendLine($"Copiados: {r.FilesCopied:N0}   Atualizados: {r.FilesUpdated:N0}   Excluídos: {r.FilesDeleted:N0}   " +
                      $"Ignorados: {r.FilesSkipped:N0}   Conflitos: {r.Conflicts:N0}   Erros: {r.Errors:N0}   Avisos: {r.Warnings:N0}");
        if (r.NotExecuted > 0)
            sb.AppendLine($"Não executados: {r.NotExecuted:N0}");
        sb.AppendLine($"Transferido: {Presentation.Bytes(r.BytesTransferred)}   Duração: {r.Duration:hh\\:mm\\:ss}");
        if (r.SafetyFolder is not null)
            sb.AppendLine($"Pasta de segurança: {r.SafetyFolder}");

        // At most 30 warnings or failures are listed. With 45 problems, 30 lines appear and then
        // "... e mais 15".
        var problems = r.Results.Where(x => x.Outcome is OperationOutcome.Warning or OperationOutcome.Failed).Take(30).ToList();
        if (problems.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("Problemas:");
            foreach (var item in problems)
                sb.AppendLine($"  [{(item.Outcome == OperationOutcome.Failed ? "ERRO" : "AVISO")}] {item.Operation.RelativePath} — {item.Message}");
            var more = r.Results.Count(x => x.Outcome is OperationOutcome.Warning or OperationOutcome.Failed) - problems.Count;
            if (more > 0)
                sb.AppendLine($"  ... e mais {more:N0} (veja o log).");
        }

        return sb.ToString();
    }

    // ---------- Log ----------

    private void FlushLog()
    {
        // At most 500 lines per tick, so a burst of 1200 queued lines takes three ticks, about 750
        // ms.
        for (var i = 0; i < 500 && _pendingLog.TryDequeue(out var line); i++)
            LogLines.Add(line);

        // The list is capped at 3000 lines by dropping the oldest first.
        while (LogLines.Count > 3000)
            LogLines.RemoveAt(0);
    }
}
