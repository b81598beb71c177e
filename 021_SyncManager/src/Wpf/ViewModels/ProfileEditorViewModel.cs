/*
 * Keeps an editable copy of one sync profile, split into five screen sections, and writes it back
 * through the repository only when the user saves. LoadAsync clones the given profile into
 * _profile and copies each field into a bound property while _loading keeps the dirty flag off.
 * Later edits go through Edit and Touch, which raise IsDirty once. Build clones _profile again,
 * copies the edited values back, trims the text and turns the mass-delete percent into a fraction.
 * SaveAsync checks the name and both paths, saves that result and raises Closed, and
 * TestConnectionsAsync reports per-folder access as text plus a colour.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Core.Paths;
using SyncManager.Wpf.Mvvm;
using SyncManager.Wpf.Services;

namespace SyncManager.Wpf.ViewModels;

/// <summary>
/// Editor de perfil organizado por seções na barra esquerda — equivalente às seções do FreeFileSync:
/// Geral, Método de comparação, Filtros, Agendamento e Avançado. O agendamento vive <i>dentro</i> do
/// editor (<see cref="Schedule" />). As alterações só são gravadas ao clicar em <see cref="SaveCommand" />;
/// <see cref="IsDirty" /> indica alterações não salvas (usado para confirmar antes de sair).
/// </summary>
public sealed class ProfileEditorViewModel : ObservableObject
{
    /// <summary>
    /// Used only by SaveAsync.
    /// </summary>
    private readonly IProfileRepository _repo;
    /// <summary>
    /// Used only by Browse, to show the folder picker.
    /// </summary>
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Used only by TestAsync, to check whether a folder can be accessed.
    /// </summary>
    private readonly IFileSystem _fs;

    public ProfileEditorViewModel(
        IProfileRepository repo, IDialogService dialogs, IFileSystem fs, ScheduleViewModel schedule)
    {
        _repo = repo;
        _dialogs = dialogs;
        _fs = fs;
        Schedule = schedule;

        // The parameter must be the exact name of an EditorSection member; Enum.Parse throws on
        // any other string, including null.
        SelectSectionCommand = new RelayCommand<string>(s => Section = Enum.Parse<EditorSection>(s!));
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        // Cancelling leaves IsDirty as it is, so the caller can still check it or call
        // ForgetChanges.
        CancelCommand = new RelayCommand(() => Closed?.Invoke(null));
        BrowseSourceCommand = new RelayCommand(() => Browse(p => Source = p, Source, "Pasta Source"));
        BrowseTargetCommand = new RelayCommand(() => Browse(p => Target = p, Target, "Pasta Target"));
        BrowseSafetyCommand = new RelayCommand(() => Browse(p => SafetyFolder = p, SafetyFolder, "Pasta de segurança"));
        // The can-execute predicate reads _testing, which is true while TestConnectionsAsync runs.
        TestConnectionsCommand = new AsyncRelayCommand(TestConnectionsAsync, () => !_testing);
        // The backing field goes by ref so Add can empty the text box buffer directly, which skips
        // the setter; Add then raises the notification itself using the name passed here.
        AddExcludeCommand = new RelayCommand(() => Add(Excludes, ref _newExclude, nameof(NewExclude)));
        AddIncludeCommand = new RelayCommand(() => Add(Includes, ref _newInclude, nameof(NewInclude)));
        // Removes from both lists because the entry may be in either one; Remove on the list that
        // lacks it does nothing, and the extra Touch has no effect once the editor is dirty.
        RemoveFilterCommand = new RelayCommand<FilterEntry>(e => { Excludes.Remove(e!); Includes.Remove(e!); Touch(); });

        // Qualquer mudança nas listas de filtro também marca o editor como alterado.
        Excludes.CollectionChanged += (_, _) => Touch();
        // These handlers also fire during the Clear and Add calls in LoadAsync, but _loading makes
        // Touch ignore them there.
        Includes.CollectionChanged += (_, _) => Touch();
    }

    // ----- fontes estáticas -----
    public IReadOnlyList<MethodOption> Methods => MethodCatalog.Methods;
    public IReadOnlyList<DeleteOption> DeleteOptions => MethodCatalog.DeleteOptions;

    public ScheduleViewModel Schedule { get; }

    public RelayCommand<string> SelectSectionCommand { get; }
    public AsyncRelayCommand SaveCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand BrowseSourceCommand { get; }
    public RelayCommand BrowseTargetCommand { get; }
    public RelayCommand BrowseSafetyCommand { get; }
    public AsyncRelayCommand TestConnectionsCommand { get; }
    public RelayCommand AddExcludeCommand { get; }
    public RelayCommand AddIncludeCommand { get; }
    public RelayCommand<FilterEntry> RemoveFilterCommand { get; }

    /// <summary>
    /// Disparado para fechar o editor. <c>null</c> = cancelado/sem alteração; caso contrário, o perfil
    /// salvo no banco (com <c>Id</c> definitivo quando novo).
    /// </summary>
    public event Action<SyncProfile?>? Closed;

    /// <summary>
    /// Id 0 means the profile has never been saved; this drives Title, CanSchedule and whether
    /// LoadAsync loads the schedule.
    /// </summary>
    public bool IsNew => _profile.Id == 0;
    public string Title => IsNew ? "Novo perfil" : $"Editar perfil — {_profile.Name}";

    /// <summary>True se houver alterações não salvas.</summary>
    public bool IsDirty => _dirty;

    /// <summary>Permite o chamador descartar o estado de "não salvo" antes de fechar.</summary>
    public void ForgetChanges()
    {
        // Only the flag is cleared, and field values stay as they are; the next real edit sets it
        // again through Touch.
        _dirty = false;
        OnPropertyChanged(nameof(IsDirty));
    }

    // =====================================================================
    // Navegação por seções
    // =====================================================================
    private EditorSection _section;
    public EditorSection Section
    {
        get => _section;
        set
        {
            // SetProperty returns false when the value is unchanged, and then no dependent
            // notification is raised; all ten Is and Tag properties below are computed from
            // _section, so each is re-raised.
            if (!SetProperty(ref _section, value)) return;
            OnPropertyChanged(nameof(IsGeneral));
            OnPropertyChanged(nameof(IsMethod));
            OnPropertyChanged(nameof(IsFilters));
            OnPropertyChanged(nameof(IsSchedule));
            OnPropertyChanged(nameof(IsAdvanced));
            OnPropertyChanged(nameof(GeneralTag));
            OnPropertyChanged(nameof(MethodTag));
            OnPropertyChanged(nameof(FiltersTag));
            OnPropertyChanged(nameof(ScheduleTag));
            OnPropertyChanged(nameof(AdvancedTag));
        }
    }
    public bool IsGeneral => _section == EditorSection.General;
    public bool IsMethod => _section == EditorSection.Method;
    public bool IsFilters => _section == EditorSection.Filters;
    public bool IsSchedule => _section == EditorSection.Schedule;
    public bool IsAdvanced => _section == EditorSection.Advanced;
    /// <summary>
    /// For example, Section = Filters gives FiltersTag "active" and an empty string for the other
    /// four tags.
    /// </summary>
    public string GeneralTag => IsGeneral ? "active" : "";
    public string MethodTag => IsMethod ? "active" : "";
    public string FiltersTag => IsFilters ? "active" : "";
    public string ScheduleTag => IsSchedule ? "active" : "";
    public string AdvancedTag => IsAdvanced ? "active" : "";

    /// <summary>O agendamento só pode ser configurado depois que o perfil foi salvo.</summary>
    public bool CanSchedule => !IsNew;
    /// <summary>
    /// Inverse of CanSchedule for bindings that need it; both are re-raised only in LoadAsync.
    /// </summary>
    public bool CannotSchedule => IsNew;

    private string _error = "";
    public string Error
    {
        get => _error;
        // HasError is re-raised only when the message text actually changes.
        private set { if (SetProperty(ref _error, value)) OnPropertyChanged(nameof(HasError)); }
    }
    public bool HasError => _error.Length > 0;

    // =====================================================================
    // Seção Geral
    // =====================================================================
    private string _name = "";
    /// <summary>
    /// Edit raises the change and marks the editor dirty only when the new value differs from the
    /// old one.
    /// </summary>
    public string Name { get => _name; set => Edit(ref _name, value); }

    private string _source = "";
    public string Source { get => _source; set => Edit(ref _source, value); }

    private string _target = "";
    public string Target { get => _target; set => Edit(ref _target, value); }

    private bool _subfolders;
    public bool IncludeSubfolders { get => _subfolders; set => Edit(ref _subfolders, value); }

    private bool _timestamps;
    public bool PreserveTimestamps { get => _timestamps; set => Edit(ref _timestamps, value); }

    private bool _attributes;
    public bool PreserveAttributes { get => _attributes; set => Edit(ref _attributes, value); }

    private string _sourceTest = "";
    /// <summary>
    /// The test results use SetProperty instead of Edit, so running a test never marks the profile
    /// as changed.
    /// </summary>
    public string SourceTestText { get => _sourceTest; private set => SetProperty(ref _sourceTest, value); }
    private string _targetTest = "";
    public string TargetTestText { get => _targetTest; private set => SetProperty(ref _targetTest, value); }
    private Brush _sourceTestBrush = Presentation.Gray;
    public Brush SourceTestBrush { get => _sourceTestBrush; private set => SetProperty(ref _sourceTestBrush, value); }
    private Brush _targetTestBrush = Presentation.Gray;
    public Brush TargetTestBrush { get => _targetTestBrush; private set => SetProperty(ref _targetTestBrush, value); }

    /// <summary>
    /// Resets every option except name, paths, method, delete option and filter lists; the final
    /// Touch marks the editor dirty even when every value already matched its default.
    /// </summary>
    public RelayCommand RestoreDefaultsCommand => new(() =>
    {
        IncludeSubfolders = true;
        PreserveTimestamps = true;
        PreserveAttributes = true;
        VerifyContentByHash = false;
        VerifyCopyByHash = false;
        ToleranceSeconds = 2;                        // tolerância de carimbo do FFS
        IncludeHidden = true;
        IncludeSystem = false;
        FilterCaseSensitive = false;
        FilterWildcards = true;
        SafetyFolder = "";
        BackupBeforeOverwrite = true;
        ContinueOnError = true;                      // configuração padrão do FFS
        ConfirmDeletes = true;                       // proteção contra exclusão em massa
        // Each value passes through its setter's clamp; 30 lies inside the 1 to 100 range and is
        // stored as is.
        MassDeletePercent = 30;
        MaxParallel = 0;
        RetryCount = 3;
        RetryDelayMs = 500;
        Touch();
    });

    // =====================================================================
    // Seção Método (escolhido da lista, sem combo a cada item)
    // =====================================================================
    private MethodOption _method = MethodCatalog.Methods[0];
    public MethodOption SelectedMethod
    {
        get => _method;
        // A null from the binding is ignored, so the previous method stays selected;
        // MethodDescription is re-raised only on a real change.
        set { if (value is not null && Edit(ref _method, value)) OnPropertyChanged(nameof(MethodDescription)); }
    }
    public string MethodDescription => _method.Description;

    private DeleteOption _delete = MethodCatalog.DeleteOptions[0];
    /// <summary>
    /// Nullable for the binding only; the backing field never becomes null, because null
    /// assignments are ignored.
    /// </summary>
    public DeleteOption? SelectedDeleteOption
    {
        get => _delete;
        set { if (value is not null) Edit(ref _delete, value); }
    }

    private int _tolerance;
    /// <summary>
    /// Negative input becomes 0 before the comparison, so setting -3 when the value is already 0
    /// counts as no change.
    /// </summary>
    public int ToleranceSeconds { get => _tolerance; set => Edit(ref _tolerance, Math.Max(0, value)); }

    private bool _hash;
    public bool VerifyContentByHash { get => _hash; set => Edit(ref _hash, value); }

    private bool _copyHash;
    public bool VerifyCopyByHash { get => _copyHash; set => Edit(ref _copyHash, value); }

    // =====================================================================
    // Seção Filtros (inclusão / exclusão)
    // =====================================================================
    public ObservableCollection<FilterEntry> Excludes { get; } = new();
    public ObservableCollection<FilterEntry> Includes { get; } = new();

    private string _newExclude = "";
    /// <summary>
    /// The new-pattern text boxes use SetProperty, so typing does not mark the editor dirty; only
    /// adding the entry does, through CollectionChanged.
    /// </summary>
    public string NewExclude { get => _newExclude; set => SetProperty(ref _newExclude, value); }
    private string _newInclude = "";
    public string NewInclude { get => _newInclude; set => SetProperty(ref _newInclude, value); }

    private bool _hidden;
    public bool IncludeHidden { get => _hidden; set => Edit(ref _hidden, value); }

    private bool _system;
    public bool IncludeSystem { get => _system; set => Edit(ref _system, value); }

    private bool _caseSensitive;
    public bool FilterCaseSensitive { get => _caseSensitive; set => Edit(ref _caseSensitive, value); }

    private bool _wildcards;
    public bool FilterWildcards { get => _wildcards; set => Edit(ref _wildcards, value); }

    // =====================================================================
    // Seção Avançado (segurança e desempenho)
    // =====================================================================
    private string _safety = "";
    public string SafetyFolder { get => _safety; set => Edit(ref _safety, value); }

    private bool _backup;
    public bool BackupBeforeOverwrite { get => _backup; set => Edit(ref _backup, value); }

    private bool _continue;
    public bool ContinueOnError { get => _continue; set => Edit(ref _continue, value); }

    private bool _confirmDeletes;
    public bool ConfirmDeletes { get => _confirmDeletes; set => Edit(ref _confirmDeletes, value); }

    private int _massDeletePercent;
    public int MassDeletePercent
    {
        get => _massDeletePercent;
        // Out-of-range values are pulled in, for example 0 becomes 1 and 150 becomes 100; Build
        // divides by 100, so the saved threshold lies between 0.01 and 1.0.
        set => Edit(ref _massDeletePercent, Math.Clamp(value, 1, 100));
    }

    private int _parallel;
    /// <summary>
    /// Kept between 0 and 32; RestoreDefaults uses 0.
    /// </summary>
    public int MaxParallel { get => _parallel; set => Edit(ref _parallel, Math.Clamp(value, 0, 32)); }

    private int _retries;
    /// <summary>
    /// Kept between 0 and 10 retries.
    /// </summary>
    public int RetryCount { get => _retries; set => Edit(ref _retries, Math.Clamp(value, 0, 10)); }

    private int _retryDelay;
    /// <summary>
    /// Kept between 100 and 60000 ms, for example 50 becomes 100.
    /// </summary>
    public int RetryDelayMs { get => _retryDelay; set => Edit(ref _retryDelay, Math.Clamp(value, 100, 60000)); }

    // =====================================================================
    // Controle de alterações
    // =====================================================================
    private bool _dirty;
    private bool _loading;         // suprime o disparo de "dirty" durante o preenchimento inicial
    /// <summary>
    /// True while TestConnectionsAsync runs; read by the command's can-execute predicate.
    /// </summary>
    private bool _testing;
    /// <summary>
    /// Build copies from this object, so any field without an editor property comes from the
    /// profile last passed to LoadAsync.
    /// </summary>
    private SyncProfile _profile = new();   // perfil em edição (preserva Id/UUID/auditoria)

    /// <summary>Define a propriedade e marca o editor como alterado, se o valor mudou.</summary>
    private bool Edit<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        // The name comes from CallerMemberName, so when a property setter calls Edit, the
        // notification names that property.
        if (!SetProperty(ref field, value, name)) return false;
        Touch();
        return true;
    }

    private void Touch()
    {
        // Once the editor is dirty, later edits skip the notification; while loading, nothing is
        // recorded.
        if (_loading || _dirty) return;
        _dirty = true;
        OnPropertyChanged(nameof(IsDirty));
    }

    private void Browse(Action<string> set, string? current, string title)
    {
        // A null result means the dialog was cancelled; otherwise the value goes through the
        // property setter, so Edit marks the editor dirty.
        var p = _dialogs.BrowseFolder(current, title);
        if (p is not null) set(p);
    }

    private void Add(ObservableCollection<FilterEntry> list, ref string buffer, string property)
    {
        var text = buffer.Trim();
        // The duplicate check trims and ignores case whatever FilterCaseSensitive says, so "*.TMP"
        // is rejected when "*.tmp " already exists.
        if (text.Length > 0 && !list.Any(e => string.Equals(e.Text.Trim(), text, StringComparison.OrdinalIgnoreCase)))
            list.Add(new FilterEntry(text));
        // The buffer is emptied even when the text was blank or a duplicate and was not added.
        buffer = "";
        OnPropertyChanged(property);
    }

    // ----- preenchimento -----
    /// <summary>Carrega o perfil no editor. <paramref name="section" /> escolhe qual seção abrir.</summary>
    public async Task LoadAsync(SyncProfile profile, EditorSection section = EditorSection.General)
    {
        // The editor works on a clone of the argument; edited values stay in this view model and
        // reach a profile object only in Build.
        _profile = profile.Clone();
        // Every assignment below still raises its property change, but Touch ignores it while
        // _loading is true.
        _loading = true;
        try
        {
            var p = _profile;
            Name = p.Name;
            Source = p.SourcePath;
            Target = p.TargetPath;
            IncludeSubfolders = p.IncludeSubfolders;
            PreserveTimestamps = p.PreserveTimestamps;
            PreserveAttributes = p.PreserveAttributes;
            // A method missing from the catalog falls back to the first entry.
            SelectedMethod = Methods.FirstOrDefault(m => m.Method == p.Method) ?? Methods[0];
            // First throws when no delete option matches; the finally block still resets _loading.
            SelectedDeleteOption = DeleteOptions.First(d => d.Strategy == p.DeleteStrategy);
            ToleranceSeconds = p.TimestampToleranceSeconds;
            VerifyContentByHash = p.VerifyContentByHash;
            VerifyCopyByHash = p.VerifyCopyByHash;
            IncludeHidden = p.IncludeHidden;
            IncludeSystem = p.IncludeSystem;
            FilterCaseSensitive = p.FilterCaseSensitive;
            FilterWildcards = p.FilterWildcards;
            SafetyFolder = p.SafetyFolderPath ?? "";
            BackupBeforeOverwrite = p.BackupBeforeOverwrite;
            ContinueOnError = p.ContinueOnError;
            ConfirmDeletes = p.ConfirmDeletes;
            // Turns the fraction into a percent, for example 0.3 becomes 30; 0.004 rounds to 0,
            // which the setter clamps to 1.
            MassDeletePercent = (int)Math.Round(p.MassDeleteThreshold * 100);
            MaxParallel = p.MaxParallelFileOperations;
            RetryCount = p.TransientRetryCount;
            RetryDelayMs = p.TransientRetryDelayMs;

            Excludes.Clear();
            foreach (var e in p.ExcludePatterns) Excludes.Add(new FilterEntry(e));
            Includes.Clear();
            foreach (var i in p.IncludePatterns) Includes.Add(new FilterEntry(i));
            NewExclude = "";
            NewInclude = "";

            // O carregamento inicial não deve contar como alteração do usuário.
            SourceTestText = "";
            TargetTestText = "";
            Error = "";
        }
        finally { _loading = false; }
        // Cleared after the finally block, because Touch never clears the flag and it may still be
        // true from an earlier editing session.
        _dirty = false;

        // Set last; if the section is the same as before, no section notifications are raised.
        Section = section;
        OnPropertyChanged(nameof(IsDirty));
        OnPropertyChanged(nameof(IsNew));
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(CanSchedule));
        OnPropertyChanged(nameof(CannotSchedule));

        // The schedule needs a saved profile, so a new profile leaves Schedule as it was.
        if (!IsNew) await Schedule.LoadAsync(_profile);
    }

    private SyncProfile Build()
    {
        // Starts from a clone so Id and fields the editor does not handle pass through, and
        // calling Build never changes _profile.
        var p = _profile.Clone();
        p.Name = Name.Trim();
        p.SourcePath = Source.Trim();
        p.TargetPath = Target.Trim();
        p.Method = SelectedMethod.Method;
        p.IncludeSubfolders = IncludeSubfolders;
        p.PreserveTimestamps = PreserveTimestamps;
        p.PreserveAttributes = PreserveAttributes;
        p.VerifyContentByHash = VerifyContentByHash;
        p.VerifyCopyByHash = VerifyCopyByHash;
        p.TimestampToleranceSeconds = ToleranceSeconds;
        p.IncludeHidden = IncludeHidden;
        p.IncludeSystem = IncludeSystem;
        p.ContinueOnError = ContinueOnError;
        p.ConfirmDeletes = ConfirmDeletes;
        p.BackupBeforeOverwrite = BackupBeforeOverwrite;
        p.DeleteStrategy = SelectedDeleteOption.Strategy;
        p.SafetyFolderPath = string.IsNullOrWhiteSpace(SafetyFolder) ? null : SafetyFolder.Trim();
        // Entries that are empty after trimming are dropped.
        p.ExcludePatterns = Excludes.Select(e => e.Text.Trim()).Where(t => t.Length > 0).ToList();
        p.IncludePatterns = Includes.Select(i => i.Text.Trim()).Where(t => t.Length > 0).ToList();
        p.FilterCaseSensitive = FilterCaseSensitive;
        p.FilterWildcards = FilterWildcards;
        p.MaxParallelFileOperations = MaxParallel;
        p.TransientRetryCount = RetryCount;
        p.TransientRetryDelayMs = RetryDelayMs;
        // For example, 30 becomes 0.3.
        p.MassDeleteThreshold = MassDeletePercent / 100.0;
        return p;
    }

    /// <summary>Valor em edição (ainda não salvo).</summary>
    public SyncProfile GetProfile() => Build();

    // =====================================================================
    // Salvar / cancelar / testar
    // =====================================================================
    public async Task SaveAsync()
    {
        // The old error is cleared first; the IsNullOrWhiteSpace checks match the trimming that
        // Build applies.
        Error = "";
        if (string.IsNullOrWhiteSpace(Name))
        { Error = "Informe o nome do perfil (seção Geral)."; Section = EditorSection.General; return; }
        if (string.IsNullOrWhiteSpace(Source) || string.IsNullOrWhiteSpace(Target))
        { Error = "Informe as pastas Source e Target (seção Geral)."; Section = EditorSection.General; return; }

        try
        {
            // On a duplicate name the user is sent back to the General section; any other
            // exception is shown with a prefix. In both cases the editor stays open and dirty.
            var saved = await _repo.SaveAsync(Build());
            // Cleared before Closed is raised, so a handler that reads IsDirty sees false.
            _dirty = false;
            OnPropertyChanged(nameof(IsDirty));
            Closed?.Invoke(saved);
        }
        catch (DuplicateProfileNameException ex)
        { Error = ex.Message; Section = EditorSection.General; }
        catch (Exception ex) { Error = $"Não foi possível salvar o perfil: {ex.Message}"; }
    }

    public async Task TestConnectionsAsync()
    {
        // Stays true across both checks; the finally block resets it even if a check throws.
        _testing = true;
        SourceTestText = "Testando...";
        TargetTestText = "Testando...";
        SourceTestBrush = Presentation.Gray;
        TargetTestBrush = Presentation.Gray;
        try
        {
            // The checks run one after another: the source needs read access only, and the target
            // also needs write access. Both results are shown only after both finish.
            var (st, sb) = await TestAsync(Source, false);
            var (tt, tb) = await TestAsync(Target, true);
            SourceTestText = st; SourceTestBrush = sb;
            TargetTestText = tt; TargetTestBrush = tb;
        }
        finally { _testing = false; }
    }

    private async Task<(string text, Brush color)> TestAsync(string path, bool requireWrite)
    {
        // A blank path is reported in orange without calling the file system.
        if (string.IsNullOrWhiteSpace(path)) return ("Informe o caminho.", Presentation.Orange);
        try
        {
            // The checks run in this order: exists, read, write. The first failure wins, so a
            // target that exists but is read-only shows the write message. Only argument,
            // not-supported and IO exceptions are caught below.
            var status = await _fs.CheckRootAsync(PathUtil.NormalizeRoot(path), requireWrite, CancellationToken.None);
            if (!status.Exists) return ("Inacessível: " + status.Error, Presentation.Red);
            if (!status.CanRead) return ("Sem permissão de leitura: " + status.Error, Presentation.Red);
            if (requireWrite && !status.CanWrite) return ("Sem permissão de escrita: " + status.Error, Presentation.Red);
            return (requireWrite ? "Acessível (leitura e escrita)" : "Acessível (leitura)", Presentation.Green);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or IOException)
        { return ("Caminho inválido: " + ex.Message, Presentation.Red); }
    }
}
