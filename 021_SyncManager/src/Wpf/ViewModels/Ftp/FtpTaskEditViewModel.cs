/*
 * Drives a six-step wizard that edits one FTP sync task in memory and writes it only once, through
 * the task service, when the user saves. Property setters write straight into the held task object
 * and then call Edited, which drops any remote-destination acknowledgement, rechecks the step that
 * has a pending error, and refreshes the review. Moving forward validates every step being passed.
 * Entering step 2 checks the local folder, step 4 loads the local tree and the remote listing, and
 * steps 4 to 6 recompute the preview. The selection model starts from the task's include and
 * exclude lists, and ExecuteSaveAsync copies it back together with the pattern entries just before
 * the service call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using SyncManager.Application.Ftp;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Filtering;
using SyncManager.Core.Models;
using SyncManager.Infrastructure.Ftp;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

// ===========================================================================
// ViewModel do assistente de edição de tarefa FTP ("Sincronização FTP" →
// duplo clique em "Nova tarefa de sincronização FTP").
//
// Fluxo aprovado: navegação LIVRE por abas pelos CABEÇALHOS numerados, com
// validação por etapa ao avançar/salvar e SALVAMENTO FINAL ÚNICO — nenhuma etapa
// grava no banco; a tarefa só é persistida ao confirmar "Salvar tarefa".
//
// Seleção: T4 (pastas/arquivos) usa as RÉGUAS tri-estado com lazy loading sobre
// a origem local REAL; arquivos desmarcados ficam documentados em
// ExcludedRelativePaths. Escopo persistente e exclusões são modelados em
// FtpSyncTask (fonte de verdade), não apenas em comparação temporária.
// ===========================================================================
public sealed class FtpTaskEditViewModel : ObservableObject
{
    /// <summary>
    /// Upper bound for Step. Next is enabled only below it and Save only at it. StepTitle indexes
    /// Steps[Step - 1], so this value must not exceed the number of items in Steps.
    /// </summary>
    public const int LastStep = 6;

    private readonly IFtpTaskService _taskService;
    private readonly IFtpConnectionService _connectionService;
    /// <summary>
    /// Optional. When null, the webhook test only reports that the service is unavailable.
    /// </summary>
    private readonly IFtpNotificationService? _notificationService;
    /// <summary>
    /// Optional. When null, the remote check, the remote picker and the remote preview report an
    /// error, and the save skips its remote confirmation round.
    /// </summary>
    private readonly IFtpDirectoryBrowser? _directoryBrowser;
    /// <summary>
    /// Fixed at construction from an empty Id. It keeps its value even after ExecuteSaveAsync
    /// assigns an Id, so WindowTitle keeps the "new task" wording for the whole lifetime of this
    /// view model.
    /// </summary>
    private readonly bool _isNew;

    /// <summary>
    /// The task object is edited in place: every field property reads and writes it directly, and
    /// it is what gets handed to the task service on save.
    /// </summary>
    private FtpSyncTask _task;
    private FtpConnectionProfile? _selectedProfile;
    private bool _isSaving;

    /// <summary>
    /// One-based index into Steps, from 1 to LastStep.
    /// </summary>
    private int _step = 1;
    private string _validationMessage = string.Empty;
    /// <summary>
    /// Number of the step whose error is currently shown, or 0 when none is. RefreshSteps uses it
    /// to mark that header as Error, and Edited uses it to decide which step to recheck.
    /// </summary>
    private int _validationStep;
    /// <summary>
    /// Name of the field the current error belongs to. An empty string means a general error, and
    /// "Selection" is used for the step 4 rule. It drives the Has*Error flags.
    /// </summary>
    private string _errorField = string.Empty;

    /// <summary>
    /// Set when a save finds the remote destination unconfirmed, so that the next Save click writes
    /// anyway. Edited and selection changes reset it, so any change after the warning brings the
    /// question back.
    /// </summary>
    private bool _remoteUnverifiedAcknowledged;

    // ---------- Seleção das réguas (T4) ----------
    private readonly FtpSelectionModel _selection;
    private bool _isLoadingTree;
    private string _treeMessage = string.Empty;
    private bool _isLoadingRemote;
    private string _remoteMessage = string.Empty;
    /// <summary>
    /// Source path the local tree was last built for. An empty value forces LoadLocalTreeAsync to
    /// rebuild even when roots are present.
    /// </summary>
    private string _treeLoadedFor = string.Empty;
    /// <summary>
    /// Each remote listing gets a new source, and the previous one is cancelled first, so results
    /// from an older listing are dropped.
    /// </summary>
    private CancellationTokenSource? _remoteCts;

    public ObservableCollection<FtpConnectionProfile> AvailableProfiles { get; } = new();

    /// <summary>
    /// The SelectedStrategy getter looks the task's strategy up here with First, so any strategy
    /// the task can hold must appear in this list, or the getter throws InvalidOperationException.
    /// </summary>
    public IReadOnlyList<StrategyOption> StrategyOptions { get; } = new[]
    {
        new StrategyOption(FtpComparisonStrategy.SizeAndTimestamp, "Tamanho e data de modificação"),
        new StrategyOption(FtpComparisonStrategy.SizeOnly, "Somente tamanho"),
        new StrategyOption(FtpComparisonStrategy.ChecksumIfSupported, "Checksum, se o servidor suportar")
    };

    public ObservableCollection<FtpComparisonStrategy> AvailableStrategies { get; } = new(new[]
    {
        FtpComparisonStrategy.SizeAndTimestamp,
        FtpComparisonStrategy.SizeOnly,
        FtpComparisonStrategy.ChecksumIfSupported
    });

    public ObservableCollection<WebFrameworkPreset> AvailableFrameworkPresets { get; } = new(new[]
    {
        WebFrameworkPreset.None,
        WebFrameworkPreset.Laravel,
        WebFrameworkPreset.NodeJs,
        WebFrameworkPreset.AspNetCore,
        WebFrameworkPreset.ReactViteSpa,
        WebFrameworkPreset.WordPress
    });

    public ObservableCollection<FtpWebhookType> AvailableWebhookTypes { get; } = new(new[]
    {
        FtpWebhookType.GenericJson,
        FtpWebhookType.Discord,
        FtpWebhookType.Slack,
        FtpWebhookType.MicrosoftTeams
    });

    // ---------- Construtor ----------
    public FtpTaskEditViewModel(
        FtpSyncTask task,
        IFtpTaskService taskService,
        IFtpConnectionService connectionService,
        IFtpNotificationService? notificationService = null,
        IFtpDirectoryBrowser? directoryBrowser = null)
    {
        // The reference itself is stored; the constructor makes no copy.
        _task = task;
        // An empty Guid marks a task that has never been saved. ExecuteSaveAsync generates the Id
        // later.
        _isNew = task.Id == Guid.Empty;
        _taskService = taskService;
        _connectionService = connectionService;
        _notificationService = notificationService;
        _directoryBrowser = directoryBrowser;

        // seleção persistente (fonte de verdade da tarefa)
        _selection = new FtpSelectionModel(task.IncludedRelativePaths, task.ExcludedRelativePaths);
        // Every selection change, whether from the tree, from removing an inclusion or from
        // clearing, is funnelled through OnSelectionChanged, which refreshes node states, the rule
        // lists and the review.
        _selection.Changed += OnSelectionChanged;

        // The numbers here must run 1 to LastStep in order, because StepTitle and RefreshSteps
        // match headers to Step by position and by number.
        Steps = new ObservableCollection<WizardStepItem>
        {
            new(1, "Geral"),
            new(2, "Conexão e caminhos"),
            new(3, "Método"),
            new(4, "Pastas selecionadas"),
            new(5, "Filtros"),
            new(6, "Revisão")
        };

        // Each choice's callback goes through the SyncMethod setter, so clicking a card updates
        // the task, re-marks all cards and raises the method-dependent properties in one path.
        MethodChoices = new[]
        {
            new MethodChoice(FtpSyncMethod.UpdateTarget, "Atualizar destino",
                new[] { "Envia novos e modificados.", "Não exclui arquivos no servidor." },
                m => { SyncMethod = m; }),
            new MethodChoice(FtpSyncMethod.MirrorSource, "Espelhar origem",
                new[] { "Faz o servidor ficar igual à pasta local.", "Pode excluir arquivos remotos." },
                m => { SyncMethod = m; }),
            new MethodChoice(FtpSyncMethod.CopyNewOnly, "Copiar somente novos",
                new[] { "Não substitui arquivos existentes." },
                m => { SyncMethod = m; }),
            new MethodChoice(FtpSyncMethod.DownloadServer, "Baixar do servidor",
                new[] { "Sincroniza remoto → local." },
                m => { SyncMethod = m; })
        };
        // Must run after MethodChoices is assigned, because it iterates them to flag the card that
        // matches the task's stored method.
        MarkMethod();

        // padrões de exclusão existentes na tarefa
        foreach (var pattern in task.ExclusionPatterns)
        {
            // Entries are created before the first RebuildExclusions so the exception list shows
            // them. Each entry calls SyncPatterns when it changes.
            _patternEntries.Add(NewPatternEntry(pattern));
        }

        // Fills InclusionRules and Exclusions from the freshly built selection model and pattern
        // entries, so step 5 is populated even before any selection change.
        RebuildExclusions();

        // comandos
        BackCommand = new RelayCommand(GoBack, () => Step > 1);
        // The CanExecute predicates depend on Step and are re-queried because the Step setter
        // raises CanExecuteChanged on Back, Next and Save.
        NextCommand = new RelayCommand(async () => await GoNextAsync(), () => Step < LastStep);
        // Header clicks and review edit links (below) share NavigateToAsync, so both validate
        // intermediate steps when jumping forward.
        NavigateCommand = new RelayCommand<int>(async s => await NavigateToAsync(s));
        CancelCommand = new RelayCommand(() => RequestCancel?.Invoke());
        SaveCommand = new RelayCommand(async () => await ExecuteSaveAsync(), () => Step == LastStep);
        RetryTreeCommand = new RelayCommand(async () => await LoadLocalTreeAsync(force: true));
        RetryRemoteCommand = new RelayCommand(async () => await LoadRemotePreviewAsync());
        BrowseRemoteCommand = new RelayCommand(OpenRemotePicker);
        BrowseLocalFolderCommand = new RelayCommand(ExecuteBrowseLocalFolder);
        CheckLocalCommand = new RelayCommand(CheckLocal);
        CheckRemoteCommand = new RelayCommand(async () => await CheckRemoteAsync());
        ClearSelectionCommand = new RelayCommand(() => _selection.Clear());
        ApplyPresetExclusionsCommand = new RelayCommand(ExecuteApplyPresetExclusions);
        TestWebhookCommand = new RelayCommand(async () => await ExecuteTestWebhookAsync());
        // Enabled only for non-blank text. The NewExclusionText setter raises CanExecuteChanged so
        // the button follows typing.
        AddExclusionCommand = new RelayCommand(AddExclusion, () => !string.IsNullOrWhiteSpace(NewExclusionText));
        RemoveExclusionCommand = new RelayCommand<ExclusionEntry>(RemoveExclusion);
        // Removing an inclusion just unchecks that path in the selection model; the resulting
        // Changed event rebuilds the lists.
        RemoveInclusionCommand = new RelayCommand<string>(r => _selection.SetChecked(r!, false));
        EditStepCommand = new RelayCommand<int>(async s => await NavigateToAsync(s));
        RefreshPreviewCommand = new RelayCommand(async () => await UpdatePreviewAsync());

        // Started without awaiting. When it finishes, it may set SelectedProfile, which can fill
        // empty source and target paths from the profile's defaults.
        _ = LoadProfilesAsync();
    }

    // ---------- Task ----------
    public FtpSyncTask Task
    {
        // Replacing the task here does not rebuild the selection model or the pattern entries,
        // which still hold the lists read in the constructor. ExecuteSaveAsync copies those onto
        // whatever _task is at that moment.
        get => _task;
        set => SetProperty(ref _task, value);
    }

    // ---------- Campos (delegam ao model; ReviewSections deriva deles) ----------
    public string Name
    {
        // Reads the live task. The setter below also raises WindowTitle, because the edit-mode
        // title embeds the name.
        get => _task.Name;
        set
        {
            if (_task.Name != value)
            {
                _task.Name = value;
                Edited();
                OnPropertyChanged();
                OnPropertyChanged(nameof(WindowTitle));
            }
        }
    }

    public string Description
    {
        get => _task.Description;
        // Same change-guard pattern as the other field properties: write the task only on a real
        // change, then run Edited so validation and review follow.
        set { if (_task.Description != value) { _task.Description = value; Edited(); OnPropertyChanged(); } }
    }

    public FtpConnectionProfile? SelectedProfile
    {
        get => _selectedProfile;
        set
        {
            // Nothing else happens when the same profile is assigned again.
            if (!SetProperty(ref _selectedProfile, value)) return;
            if (value is not null)
            {
                // The profile Id goes into the task at once, so the review and a later save see
                // the new connection.
                _task.ConnectionProfileId = value.Id;
                // Fills the remote path from the profile default only when the task has none. It
                // goes through the property setter, so the remote check is reset as part of the
                // assignment.
                if (string.IsNullOrWhiteSpace(_task.TargetRemotePath) && !string.IsNullOrWhiteSpace(value.DefaultRemotePath))
                    TargetRemotePath = value.DefaultRemotePath;
                // Same rule for the local source. The setter also invalidates the loaded tree and
                // the local check.
                if (string.IsNullOrWhiteSpace(_task.SourceLocalPath) && !string.IsNullOrWhiteSpace(value.DefaultLocalPath))
                    SourceLocalPath = value.DefaultLocalPath;
            }

            // A check done against the previous connection no longer says anything about the new
            // one, so the state goes back to Unknown.
            ResetRemoteCheck(); // destino anterior não vale mais para a nova conexão
            Edited();
            OnPropertyChanged(nameof(ConnectionSummary));
        }
    }

    /// <summary>
    /// Used as the one-line connection caption; the review builds its own longer text with the
    /// port.
    /// </summary>
    public string ConnectionSummary => SelectedProfile is null
        ? "Nenhuma conexão selecionada"
        : $"{SelectedProfile.Name} · {ProtocolLabel(SelectedProfile.Protocol)} · {SelectedProfile.Host}";

    /// <summary>
    /// Only the two FTPS variants get their own labels; every other protocol value, plain FTP
    /// included, is shown as "FTP".
    /// </summary>
    private static string ProtocolLabel(FtpProtocol p) => p switch
    {
        FtpProtocol.FtpsExplicit => "FTPS",
        FtpProtocol.FtpsImplicit => "FTPS implícito",
        _ => "FTP"
    };

    public string SourceLocalPath
    {
        get => _task.SourceLocalPath;
        set
        {
            // Assigning the same path does nothing, so a reload or reset is triggered only by an
            // actual change.
            if (_task.SourceLocalPath == value) return;
            _task.SourceLocalPath = value;
            // Clearing this makes the next LoadLocalTreeAsync rebuild the tree for the new root
            // instead of reusing the old nodes.
            _treeLoadedFor = string.Empty; // origem mudou: réguas precisam recarregar
            // The previous result described another folder, so it is reset to Unknown with empty
            // text; ReviewSections then shows "not checked".
            _localCheck = PathCheckState.Unknown; // verificação anterior caducou
            _localCheckText = string.Empty;
            Edited();
            OnPropertyChanged(nameof(SourceLocalPath));
            OnPropertyChanged(nameof(LocalCheck));
            OnPropertyChanged(nameof(LocalCheckText));
            // MappingText is built from both paths, so it must be raised here as well as in
            // ResetRemoteCheck.
            OnPropertyChanged(nameof(MappingText));
        }
    }

    public string TargetRemotePath
    {
        get => _task.TargetRemotePath;
        set
        {
            if (_task.TargetRemotePath == value) return;
            _task.TargetRemotePath = value;
            // A new remote path makes the earlier server check stale; the reset also raises
            // MappingText.
            ResetRemoteCheck();
            Edited();
            OnPropertyChanged(nameof(TargetRemotePath));
        }
    }

    public FtpSyncMethod SyncMethod
    {
        get => _task.SyncMethod;
        set
        {
            // Guard against redundant writes, which would otherwise re-mark the cards and clear
            // the save acknowledgement for nothing.
            if (_task.SyncMethod == value) return;
            _task.SyncMethod = value;
            MarkMethod();
            Edited();
            // Every property derived from the method is raised by hand, since none of them are
            // stored.
            foreach (var p in new[] { nameof(SyncMethod), nameof(SelectedMethodChoice), nameof(MethodWarning), nameof(IsMirror), nameof(IsDownload) })
                OnPropertyChanged(p);
        }
    }

    public IReadOnlyList<MethodChoice> MethodChoices { get; }

    /// <summary>
    /// Null when the task holds a method that has no card; the review then shows a dash.
    /// </summary>
    public MethodChoice? SelectedMethodChoice =>
        MethodChoices.FirstOrDefault(m => m.Method == SyncMethod);

    /// <summary>
    /// Drive the review warnings: mirroring gets one of two messages depending on
    /// ProhibitRemoteDeletions, and downloading gets its own.
    /// </summary>
    public bool IsMirror => SyncMethod == FtpSyncMethod.MirrorSource;
    public bool IsDownload => SyncMethod == FtpSyncMethod.DownloadServer;

    /// <summary>
    /// Sets each card's mark from a direct comparison with the task's method, so at most one card
    /// is marked, and none is when no card matches.
    /// </summary>
    private void MarkMethod()
    {
        foreach (var m in MethodChoices)
            m.Mark(m.Method == _task.SyncMethod);
    }

    // Aviso exibido em destaque na etapa Método (aprovado).
    public string MethodWarning => SyncMethod switch
    {
        FtpSyncMethod.MirrorSource =>
            "Atenção: o espelhamento pode excluir no servidor arquivos que não existem na origem. Exclusões remotas permanecem bloqueadas enquanto a trava abaixo estiver ativa e, quando habilitadas, aparecem destacadas no checklist.",
        FtpSyncMethod.DownloadServer =>
            "Atenção: este método grava na pasta local arquivos vindos do servidor e pode substituir arquivos locais diferentes. Revise o checklist antes de aprovar.",
        _ => "Exclusões remotas devem ser bloqueadas por padrão e, quando habilitadas, são mostradas com destaque no checklist."
    };

    public FtpComparisonStrategy ComparisonStrategy
    {
        get => _task.ComparisonStrategy;
        // SelectedStrategy is derived from this value. It raises its own change only when set
        // through its own setter.
        set { if (_task.ComparisonStrategy != value) { _task.ComparisonStrategy = value; Edited(); OnPropertyChanged(); } }
    }

    /// <summary>
    /// No range check is applied here; whatever the binding supplies is stored in the task.
    /// </summary>
    public int TimestampToleranceSeconds
    {
        get => _task.TimestampToleranceSeconds;
        set { if (_task.TimestampToleranceSeconds != value) { _task.TimestampToleranceSeconds = value; Edited(); OnPropertyChanged(); } }
    }

    public bool ProhibitRemoteDeletions
    {
        get => _task.ProhibitRemoteDeletions;
        set { if (_task.ProhibitRemoteDeletions != value) { _task.ProhibitRemoteDeletions = value; Edited(); OnPropertyChanged(); } }
    }

    public bool BackupBeforeOverwrite
    {
        get => _task.BackupBeforeOverwrite;
        set { if (_task.BackupBeforeOverwrite != value) { _task.BackupBeforeOverwrite = value; Edited(); OnPropertyChanged(); } }
    }

    public bool RequireExplicitChecklistConfirmation
    {
        get => _task.RequireExplicitChecklistConfirmation;
        set { if (_task.RequireExplicitChecklistConfirmation != value) { _task.RequireExplicitChecklistConfirmation = value; Edited(); OnPropertyChanged(); } }
    }

    public double MaxRemoteDeletePercentage
    {
        get => _task.MaxRemoteDeletePercentage;
        set
        {
            // Compares with a tolerance of 0.001, so for example a stored 10.0 and a new 10.0005
            // count as equal and nothing is written.
            if (Math.Abs(_task.MaxRemoteDeletePercentage - value) > 0.001)
            {
                _task.MaxRemoteDeletePercentage = value;
                Edited();
                OnPropertyChanged();
            }
        }
    }

    public bool UseAtomicUpload
    {
        get => _task.UseAtomicUpload;
        set { if (_task.UseAtomicUpload != value) { _task.UseAtomicUpload = value; Edited(); OnPropertyChanged(); } }
    }

    public bool EnableMaintenanceMode
    {
        get => _task.EnableMaintenanceMode;
        set { if (_task.EnableMaintenanceMode != value) { _task.EnableMaintenanceMode = value; Edited(); OnPropertyChanged(); } }
    }

    public string MaintenanceFileName
    {
        // A null file name is exposed as empty. The setter compares against the stored value, so
        // writing "" over null counts as a change and stores "".
        get => _task.MaintenanceFileName ?? string.Empty;
        set { if (_task.MaintenanceFileName != value) { _task.MaintenanceFileName = value; Edited(); OnPropertyChanged(); } }
    }

    public bool NotifyOnCompletion
    {
        get => _task.NotifyOnCompletion;
        set { if (_task.NotifyOnCompletion != value) { _task.NotifyOnCompletion = value; Edited(); OnPropertyChanged(); } }
    }

    public string WebhookUrl
    {
        // Same null-to-empty exposure as MaintenanceFileName. The test command checks this value
        // with IsNullOrWhiteSpace before sending.
        get => _task.WebhookUrl ?? string.Empty;
        set { if (_task.WebhookUrl != value) { _task.WebhookUrl = value; Edited(); OnPropertyChanged(); } }
    }

    public FtpWebhookType WebhookType
    {
        get => _task.WebhookType;
        set { if (_task.WebhookType != value) { _task.WebhookType = value; Edited(); OnPropertyChanged(); } }
    }

    public WebFrameworkPreset FrameworkPreset
    {
        get => _task.FrameworkPreset;
        set
        {
            if (_task.FrameworkPreset != value)
            {
                _task.FrameworkPreset = value;
                Edited();
                OnPropertyChanged();
                // The description is derived from the preset, so it is raised alongside it.
                OnPropertyChanged(nameof(FrameworkPresetDescription));
            }
        }
    }

    /// <summary>
    /// Text comes from the preset helper for the current preset value.
    /// </summary>
    public string FrameworkPresetDescription => Infrastructure.Ftp.FtpFrameworkPresetHelper.GetPresetDescription(FrameworkPreset);

    public bool IsSaving
    {
        get => _isSaving;
        set => SetProperty(ref _isSaving, value);
    }

    public StrategyOption SelectedStrategy
    {
        // Uses First, so a strategy missing from StrategyOptions makes this getter throw.
        get => StrategyOptions.First(o => o.Value == ComparisonStrategy);
        set
        {
            // Null pushed by a selector while its items refresh is ignored, leaving the stored
            // strategy unchanged.
            if (value is not null)
            {
                ComparisonStrategy = value.Value;
                OnPropertyChanged();
            }
        }
    }

    // Qualquer edição invalida aceite de destino remoto não confirmado e
    // limpa a validação da etapa afetada (para nome/conexão a verificação
    // tem de acontecer já enquanto digita, não só ao tentar avançar).
    private void Edited()
    {
        // Any edit withdraws the earlier "save anyway" consent, so the unconfirmed-destination
        // question is asked again at the next save.
        _remoteUnverifiedAcknowledged = false;
        // Only a step that is currently showing an error is rechecked, so typing never raises new
        // errors on its own.
        if (_validationStep != 0)
        {
            // The error is cleared when the step now passes or its first failure has moved to
            // another field. Example: with a name error showing, typing a name while no profile is
            // chosen yields the profile error, whose field differs, so the message disappears
            // rather than switching.
            var (msg, field) = ValidateStepCore(_validationStep);
            if (msg is null || field != _errorField)
                ClearValidation();
        }

        // The review table is rebuilt from live values on every get, so a single notification
        // keeps it current.
        OnPropertyChanged(nameof(ReviewSections));
    }

    // ---------- Steps ----------
    public ObservableCollection<WizardStepItem> Steps { get; }

    public int Step
    {
        get => _step;
        private set
        {
            // The side effects below run only on a real step change.
            if (!SetProperty(ref _step, value)) return;
            // All step-dependent display properties are derived from _step, so they are raised
            // together.
            foreach (var p in new[] { nameof(IsStep1), nameof(IsStep2), nameof(IsStep3), nameof(IsStep4), nameof(IsStep5), nameof(IsStep6),
                                      nameof(StepTitle), nameof(StepLabel), nameof(StepHeading), nameof(StepDescription),
                                      nameof(IsLastStep), nameof(IsNotLastStep), nameof(NextButtonText), nameof(FooterNote),
                                      nameof(ReviewSections), nameof(ReviewWarnings) })
                OnPropertyChanged(p);
            // Header states depend on the current step and on validation, so they are recomputed
            // on every move.
            RefreshSteps();
            BackCommand.RaiseCanExecuteChanged();
            NextCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
        }
    }

    public bool IsStep1 => _step == 1;
    public bool IsStep2 => _step == 2;
    public bool IsStep3 => _step == 3;
    public bool IsStep4 => _step == 4;
    public bool IsStep5 => _step == 5;
    public bool IsStep6 => _step == 6;
    public bool IsLastStep => _step == LastStep;
    public bool IsNotLastStep => _step != LastStep;

    /// <summary>
    /// One-based step to zero-based index into Steps.
    /// </summary>
    public string StepTitle => Steps[_step - 1].Title;

    public string StepLabel => _step switch
    {
        1 => "INFORMAÇÕES GERAIS",
        2 => "CONEXÃO E CAMINHOS",
        3 => "MÉTODO DE SINCRONIZAÇÃO",
        4 => "ESCOPO PERSISTENTE",
        5 => "FILTROS E EXCEÇÕES",
        _ => "REVISÃO FINAL"
    };

    public string StepHeading => _step switch
    {
        1 => "Definir tarefa e caminhos",
        2 => "Confirmar origem e destino",
        3 => "O que o FileSync deve fazer?",
        4 => "Escolha o que esta tarefa pode sincronizar",
        5 => "Controle preciso da seleção",
        _ => "Revise antes de salvar"
    };

    public string StepDescription => _step switch
    {
        1 => "Dê um nome à tarefa e informe a conexão, a pasta local de origem e o diretório remoto de destino. Você poderá reutilizar a mesma conexão em várias tarefas.",
        2 => "Examine a pasta local, navegue pelo servidor e confirme o mapeamento antes de escolher o que será sincronizado.",
        3 => "O método define a direção e o comportamento da sincronização. Escolha com cuidado: ele determina o que o checklist vai propor.",
        4 => "Marque as pastas e arquivos que fazem parte desta tarefa. A seleção é salva como regras: novos arquivos dentro de pastas marcadas entram automaticamente.",
        5 => "Veja o que está incluído, adicione exceções e entenda como elas afetam a seleção. Exceções prevalecem dentro das pastas selecionadas.",
        _ => "Confira os dados reais da tarefa. Volte a qualquer etapa para corrigir; a tarefa só é gravada ao clicar em Salvar tarefa."
    };

    public string WindowTitle => _isNew ? "Nova tarefa de sincronização FTP" : $"Editar tarefa — {_task.Name}";

    public string WindowSubtitle => "Configure uma tarefa reutilizável com seleção permanente de arquivos";

    /// <summary>
    /// From step 5 the next step is the review, hence the different label.
    /// </summary>
    public string NextButtonText => _step == 5 ? "Revisar tarefa →" : "Avançar →";

    public string FooterNote => _step == LastStep
        ? "Nada foi gravado ainda: a tarefa é salva somente ao clicar em Salvar tarefa."
        : "A configuração será salva na tarefa.";

    // ---------- Validação ----------
    public string ValidationMessage
    {
        get => _validationMessage;
        private set
        {
            // The dependent flags are raised only when the text actually changes; TryValidate
            // raises the field flags itself for the case where the text stays the same.
            if (SetProperty(ref _validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
                RaiseFieldErrors();
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrEmpty(_validationMessage);
    /// <summary>
    /// Each flag requires both a message and a matching field, so a field marker left behind with
    /// no message shows nothing.
    /// </summary>
    public bool HasNameError => HasValidationMessage && _errorField == nameof(Name);
    public bool HasProfileError => HasValidationMessage && _errorField == nameof(SelectedProfile);
    public bool HasSourceError => HasValidationMessage && _errorField == nameof(SourceLocalPath);
    public bool HasTargetError => HasValidationMessage && _errorField == nameof(TargetRemotePath);
    public bool HasSelectionError => HasValidationMessage && _errorField == "Selection";
    /// <summary>
    /// An empty field name means a general error, such as a load or save failure, which is not tied
    /// to one input.
    /// </summary>
    public bool HasGeneralError => HasValidationMessage && _errorField.Length == 0;

    private void RaiseFieldErrors()
    {
        foreach (var p in new[] { nameof(HasNameError), nameof(HasProfileError), nameof(HasSourceError), nameof(HasTargetError), nameof(HasSelectionError), nameof(HasGeneralError) })
            OnPropertyChanged(p);
    }

    /// <summary>
    /// Resets all three pieces of error state together and recolours the headers, so no stale Error
    /// header remains.
    /// </summary>
    private void ClearValidation()
    {
        _validationStep = 0;
        _errorField = string.Empty;
        ValidationMessage = string.Empty;
        RefreshSteps();
    }

    /// <summary>
    /// Priority is current step, then the step holding the error, then earlier steps that pass
    /// validation (Done), and everything else is Pending. Example: on step 6 after a failed remote
    /// confirmation (error on step 2), step 2 shows Error, steps 1, 3, 4 and 5 show Done if they
    /// pass their rules, and step 6 is Current.
    /// </summary>
    private void RefreshSteps()
    {
        foreach (var s in Steps)
        {
            if (s.Number == _step)
                s.State = WizardStepState.Current;
            else if (HasValidationMessage && _validationStep == s.Number)
                s.State = WizardStepState.Error;
            else if (s.Number < _step && ValidateStepCore(s.Number).Item1 is null)
                s.State = WizardStepState.Done;
            else
                s.State = WizardStepState.Pending;
        }
    }

    /// <summary>
    /// Message-only wrapper: null means the step passes.
    /// </summary>
    public string? ValidateStep(int step) => ValidateStepCore(step).Message;

    /// <summary>
    /// Step 1 checks name, profile, source and target in that order, and the first failure wins.
    /// Step 2 needs an existing local folder and no ".." in the remote path. Step 4 needs a
    /// non-empty selection. Steps 3, 5 and 6 always pass.
    /// </summary>
    private (string? Message, string Field) ValidateStepCore(int step) => step switch
    {
        1 when string.IsNullOrWhiteSpace(Name) => ("Informe o nome da tarefa.", nameof(Name)),
        1 when SelectedProfile is null => ("Selecione a conexão FTP (cadastre uma em Conexões FTP se a lista estiver vazia).", nameof(SelectedProfile)),
        1 when string.IsNullOrWhiteSpace(SourceLocalPath) => ("Informe a pasta local de origem.", nameof(SourceLocalPath)),
        1 when string.IsNullOrWhiteSpace(TargetRemotePath) => ("Informe o diretório remoto de destino.", nameof(TargetRemotePath)),
        2 when !System.IO.Directory.Exists(SourceLocalPath) => ($"A pasta local não existe ou não está acessível: {SourceLocalPath}", nameof(SourceLocalPath)),
        2 when TargetRemotePath.Contains("..") => ("O caminho remoto não pode conter \"..\".", nameof(TargetRemotePath)),
        4 when !_selection.HasSelection => ("Selecione ao menos uma pasta ou arquivo. Uma seleção vazia não sincroniza a origem inteira.", "Selection"),
        _ => (null, string.Empty)
    };

    /// <summary>
    /// Records the field and, on failure, the step number, then shows the message. On success the
    /// step is reset to 0 and the message to empty, which also clears any earlier error.
    /// </summary>
    private bool TryValidate(int step)
    {
        var (msg, field) = ValidateStepCore(step);
        _errorField = field;
        _validationStep = msg is null ? 0 : step;
        ValidationMessage = msg ?? string.Empty;
        // Raised explicitly because the ValidationMessage setter skips notifications when the same
        // text is assigned again while the field changes.
        RaiseFieldErrors();
        RefreshSteps();
        return msg is null;
    }

    // ---------- Navegação ----------
    private async Task GoNextAsync()
    {
        // Only the current step is validated before moving one step forward.
        if (Step >= LastStep) return;
        if (!TryValidate(Step)) return;
        Step++;
        await OnEnterStepAsync();
    }

    private void GoBack()
    {
        // Going back clears any error and does not run OnEnterStepAsync, so the local check on
        // step 2 is not redone on the way back.
        ClearValidation();
        if (Step > 1) Step--;
    }

    // Abas livres "para frente" revalidam todas as etapas intermediárias.
    private async Task NavigateToAsync(int target)
    {
        // Out-of-range targets and the current step are ignored.
        if (target is < 1 or > LastStep || target == Step) return;
        // Moving backwards never validates; it just clears errors and enters the earlier step.
        if (target < Step)
        {
            ClearValidation();
            Step = target;
            await OnEnterStepAsync();
            return;
        }

        // Validates every step from the current one up to, but not including, the target. Example:
        // from 1 to 5 it checks 1, 2, 3 and 4 and stops at the first failure.
        for (var s = Step; s < target; s++)
        {
            if (!TryValidate(s))
            {
                // Moves to the first failing step and records its error there, so that header
                // shows the Error state and the field flag is raised.
                Step = s;
                TryValidate(s);
                return;
            }
        }

        // All intermediate steps passed, so no error is kept.
        ClearValidation();
        Step = target;
        await OnEnterStepAsync();
    }

    // Ao entrar em uma etapa: verifica a origem (2), carrega as réguas (4) e
    // atualiza a prévia nas etapas de seleção, filtros e revisão.
    private async Task OnEnterStepAsync()
    {
        // The local folder is re-examined on every entry into step 2, so its counts reflect the
        // current source.
        if (Step == 2)
            CheckLocal();

        if (Step == 4)
        {
            // The local tree is awaited so the preview below scans with a loaded tree. The remote
            // listing is not awaited, so a slow server never holds up the step; its errors end up
            // in RemoteMessage.
            await LoadLocalTreeAsync();
            _ = LoadRemotePreviewAsync();
        }

        // The selection, filter and review steps all show preview numbers, so the preview is
        // recomputed on entry to any of them.
        if (Step is >= 4 and <= 6)
            await UpdatePreviewAsync();

        OnPropertyChanged(nameof(ReviewSections));
        OnPropertyChanged(nameof(ReviewWarnings));
    }

    // =======================================================================
    // T2 - Conexão e caminhos
    // - Verificar Source: Directory.Exists + contagem no primeiro nível
    // - Verificar Target: lista o diretório remoto via IFtpDirectoryBrowser.
    //   Toda a E/S de rede é ASSÍNCRONA (nunca bloqueia a UI); a navegação do
    //   assistente, no entanto, NUNCA trava esperando o servidor: o aceite do
    //   destino remoto offline acontece no SaveCommand (servidor indisponível
    //   → confirmação de salvar mesmo assim, aprovada).
    // =======================================================================
    private string _localCheckText = string.Empty;
    /// <summary>
    /// Both texts start empty. The review substitutes "not checked" wording for an empty text, and
    /// ResetRemoteCheck writes that wording explicitly.
    /// </summary>
    private string _remoteCheckText = string.Empty;
    private PathCheckState _localCheck;
    /// <summary>
    /// Any value other than Ok makes the save confirm the remote path again and adds a review
    /// warning.
    /// </summary>
    private PathCheckState _remoteCheck;

    public PathCheckState LocalCheck => _localCheck;
    public string LocalCheckText => _localCheckText;
    public PathCheckState RemoteCheck => _remoteCheck;
    public string RemoteCheckText => _remoteCheckText;

    public string MappingText => $"{SourceLocalPath}  →  {TargetRemotePath}";

    /// <summary>
    /// Puts the remote check back to Unknown with its "not yet checked" text and raises the
    /// displays that depend on it.
    /// </summary>
    private void ResetRemoteCheck()
    {
        _remoteCheck = PathCheckState.Unknown;
        _remoteCheckText = "Ainda não verificado.";
        OnPropertyChanged(nameof(RemoteCheck));
        OnPropertyChanged(nameof(RemoteCheckText));
        OnPropertyChanged(nameof(MappingText));
    }

    /// <summary>
    /// Reports Error for an empty or missing path. Otherwise it counts only first-level folders and
    /// files. Example: a folder holding 3 subfolders and 10 files gives Ok with "3 folder(s) and 10
    /// file(s)". Any exception during enumeration is shown as a read-permission error.
    /// </summary>
    public void CheckLocal()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(SourceLocalPath))
            {
                _localCheck = PathCheckState.Error;
                _localCheckText = "Informe a pasta local de origem.";
            }
            else if (!System.IO.Directory.Exists(SourceLocalPath))
            {
                _localCheck = PathCheckState.Error;
                _localCheckText = "A pasta não existe ou não está acessível.";
            }
            else
            {
                var info = new System.IO.DirectoryInfo(SourceLocalPath);
                // EnumerateDirectories and EnumerateFiles without options list only immediate
                // children, so nested content is not counted.
                var level1Dirs = info.EnumerateDirectories().Count();
                var level1Files = info.EnumerateFiles().Count();
                _localCheck = PathCheckState.Ok;
                _localCheckText = $"Pasta acessível: {level1Dirs} pasta(s) e {level1Files} arquivo(s) no primeiro nível.";
            }
        }
        catch (Exception ex)
        {
            _localCheck = PathCheckState.Error;
            _localCheckText = $"Sem permissão de leitura: {ex.Message}";
        }

        OnPropertyChanged(nameof(LocalCheck));
        OnPropertyChanged(nameof(LocalCheckText));
        OnPropertyChanged(nameof(MappingText));
        OnPropertyChanged(nameof(ReviewSections));
    }

    /// <summary>
    /// Missing browser or profile gives Error. A failed listing gives Warning rather than Error,
    /// and the review treats every non-Ok state as unconfirmed.
    /// </summary>
    public async Task CheckRemoteAsync()
    {
        if (_directoryBrowser is null || SelectedProfile is null)
        {
            _remoteCheck = PathCheckState.Error;
            _remoteCheckText = "Selecione uma conexão para verificar o destino.";
        }
        else
        {
            // Shows the "checking" state before the await, so the user sees progress while the
            // server is queried.
            _remoteCheck = PathCheckState.Unknown;
            _remoteCheckText = "Verificando o servidor…";
            OnPropertyChanged(nameof(RemoteCheck));
            OnPropertyChanged(nameof(RemoteCheckText));

            try
            {
                // ConfigureAwait(true) resumes on the captured UI context, so the property
                // notifications that follow are raised there.
                var items = await _directoryBrowser.ListDirectoryAsync(SelectedProfile, TargetRemotePath).ConfigureAwait(true);
                _remoteCheck = PathCheckState.Ok;
                // Counts folders and files separately from the listed items' IsDirectory flag.
                _remoteCheckText = $"Diretório acessível no servidor: {items.Count(i => i.IsDirectory)} pasta(s) e {items.Count(i => !i.IsDirectory)} arquivo(s).";
            }
            catch (Exception ex)
            {
                // The server message is kept in the text so the save prompt can repeat it.
                _remoteCheck = PathCheckState.Warning;
                _remoteCheckText = $"Não foi possível confirmar \"{TargetRemotePath}\": {ex.Message}";
            }
        }

        OnPropertyChanged(nameof(RemoteCheck));
        OnPropertyChanged(nameof(RemoteCheckText));
        OnPropertyChanged(nameof(ReviewSections));
        OnPropertyChanged(nameof(ReviewWarnings));
    }

    // Seletor drill-in do servidor
    private void OpenRemotePicker()
    {
        // Reports the problem through the validation message on the current step, attributed to
        // the profile field, without clearing anything else first.
        if (_directoryBrowser is null || SelectedProfile is null)
        {
            _errorField = nameof(SelectedProfile);
            _validationStep = Step;
            ValidationMessage = "Selecione uma conexão FTP antes de procurar no servidor.";
            return;
        }

        // Starts browsing at the root "/" when no remote path has been entered yet.
        var picker = new FtpRemotePickerViewModel(_directoryBrowser, SelectedProfile,
            string.IsNullOrWhiteSpace(TargetRemotePath) ? "/" : TargetRemotePath, SourceLocalPath)
        {
            IsPickerMode = true
        };
        // The chosen path goes through the TargetRemotePath setter, which resets the remote check
        // and runs Edited.
        picker.Picked += path => TargetRemotePath = path;
        // The view model only builds the picker; showing it is left to whoever handles this event.
        RequestRemotePicker?.Invoke(picker);
    }

    private void ExecuteBrowseLocalFolder()
    {
        // Single-folder WPF dialog from Microsoft.Win32.
        var dialog = new OpenFolderDialog
        {
            Title = "Selecione a pasta local de origem",
            Multiselect = false
        };

        // The initial folder is set only when the current source exists, so the dialog is never
        // pointed at a missing path.
        if (!string.IsNullOrWhiteSpace(SourceLocalPath) && System.IO.Directory.Exists(SourceLocalPath))
            dialog.InitialDirectory = SourceLocalPath;

        // ShowDialog returns a nullable bool; only an explicit true replaces the source, so
        // cancelling keeps the current path.
        if (dialog.ShowDialog() == true)
            SourceLocalPath = dialog.FolderName;
    }

    /// <summary>
    /// Raised with a configured picker in picker mode; the handler is expected to display it.
    /// </summary>
    public event Action<FtpRemotePickerViewModel>? RequestRemotePicker;

    // =======================================================================
    // T4 - Seleção persistente (réguas tri-estado com lazy loading)
    // =======================================================================
    public ObservableCollection<FsNode> LocalRoots { get; } = new();
    /// <summary>
    /// Filled only by LoadRemotePreviewAsync, which clears it at the start of each run.
    /// </summary>
    public ObservableCollection<FsNode> RemoteRoots { get; } = new();

    public FtpSelectionModel Selection => _selection;

    public bool IsLoadingTree
    {
        get => _isLoadingTree;
        private set => SetProperty(ref _isLoadingTree, value);
    }

    public string TreeMessage
    {
        get => _treeMessage;
        // The visibility flag is derived from the text, so it is raised with it.
        private set { if (SetProperty(ref _treeMessage, value)) OnPropertyChanged(nameof(HasTreeMessage)); }
    }

    public bool HasTreeMessage => !string.IsNullOrEmpty(_treeMessage);

    public bool IsLoadingRemote
    {
        get => _isLoadingRemote;
        private set => SetProperty(ref _isLoadingRemote, value);
    }

    public string RemoteMessage
    {
        get => _remoteMessage;
        private set { if (SetProperty(ref _remoteMessage, value)) OnPropertyChanged(nameof(HasRemoteMessage)); }
    }

    public bool HasRemoteMessage => !string.IsNullOrEmpty(_remoteMessage);

    // abas da seleção: 0 = arquivos/réguas, 1 = exceções, 2 = prévia
    private int _selectionTab;
    /// <summary>
    /// 0 is files, 1 is exceptions, 2 is preview. Any other value leaves all three tab flags false.
    /// </summary>
    public int SelectionTab
    {
        get => _selectionTab;
        set
        {
            if (SetProperty(ref _selectionTab, value))
            {
                OnPropertyChanged(nameof(IsTabFiles));
                OnPropertyChanged(nameof(IsTabExceptions));
                OnPropertyChanged(nameof(IsTabPreview));
            }
        }
    }

    public bool IsTabFiles
    {
        get => _selectionTab == 0;
        // Only true is acted on, so a radio button that unchecks while another checks does not
        // move the tab.
        set { if (value) SelectionTab = 0; }
    }

    public bool IsTabExceptions
    {
        get => _selectionTab == 1;
        set { if (value) SelectionTab = 1; }
    }

    public bool IsTabPreview
    {
        get => _selectionTab == 2;
        // Switching to the preview tab also recomputes the preview without awaiting it.
        set { if (value) { SelectionTab = 2; _ = UpdatePreviewAsync(); } }
    }

    public bool HasSelection => _selection.HasSelection;

    /// <summary>
    /// Counts come straight from the selection model's include and exclude collections.
    /// </summary>
    public string SelectionSummary => _selection.HasSelection
        ? $"{_selection.Includes.Count} pasta(s)/arquivo(s) incluído(s) e {_selection.Excludes.Count} exceção(ões) por caminho. Novos arquivos dentro das pastas incluídas são considerados automaticamente; itens desmarcados ficam fora desta tarefa."
        : "Nenhuma pasta ou arquivo selecionado. Marque ao menos um item: uma seleção vazia NÃO sincroniza a origem inteira.";

    /// <summary>
    /// Refreshes each loaded root's tri-state display, rebuilds the rule lists and raises the
    /// summaries. It clears a step 4 error once something is selected and withdraws the remote-save
    /// acknowledgement. It does not call Edited.
    /// </summary>
    private void OnSelectionChanged()
    {
        foreach (var r in LocalRoots)
            r.RefreshState();
        RebuildExclusions();
        OnPropertyChanged(nameof(SelectionSummary));
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(ReviewSections));
        OnPropertyChanged(nameof(ReviewWarnings));
        // Only the "empty selection" error belongs to step 4, so it is cleared as soon as the
        // selection is non-empty.
        if (_validationStep == 4 && _selection.HasSelection)
            ClearValidation();
        _remoteUnverifiedAcknowledged = false;
    }

    /// <summary>
    /// Rebuilds both lists from scratch. Path exceptions get fresh entries each time, while pattern
    /// entries are the same objects, so their change callbacks keep working. Path exceptions are
    /// listed before patterns.
    /// </summary>
    private void RebuildExclusions()
    {
        InclusionRules.Clear();
        foreach (var inc in _selection.Includes)
            InclusionRules.Add(inc);

        Exclusions.Clear();
        foreach (var exc in _selection.Excludes)
            Exclusions.Add(new ExclusionEntry(exc, isPath: true));
        foreach (var entry in _patternEntries)
            Exclusions.Add(entry);
    }

    public async Task LoadLocalTreeAsync(bool force = false)
    {
        // Reuses the tree when it was already built for the same root and has nodes. force, used
        // by the retry command, always rebuilds.
        var root = SourceLocalPath;
        if (!force && _treeLoadedFor == root && LocalRoots.Count > 0)
            return;

        IsLoadingTree = true;
        TreeMessage = string.Empty;
        try
        {
            // The tree is built against the selection model so nodes can show their checked state.
            var roots = await FsNode.LoadLocalRootAsync(root, _selection).ConfigureAwait(true);
            LocalRoots.Clear();
            foreach (var r in roots)
                LocalRoots.Add(r);
            _treeLoadedFor = root;
            // A successful read with no entries is not an error, but it is reported so the empty
            // tree is explained.
            if (roots.Count == 0)
                TreeMessage = "A pasta de origem está vazia.";
        }
        catch (Exception ex)
        {
            // On failure the tree and its loaded-for marker are cleared, so the next entry into
            // step 4 tries again.
            LocalRoots.Clear();
            _treeLoadedFor = string.Empty;
            TreeMessage = $"Não foi possível ler a pasta local: {ex.Message}";
        }
        finally
        {
            IsLoadingTree = false;
        }
    }

    // Prévia assíncrona do LADO REMOTO (existentes no servidor = substituição/"atualiza").
    // Nunca bloqueia a navegação: se o servidor não responder, a régua mostra o erro.
    public async Task LoadRemotePreviewAsync()
    {
        // Old listing and message are cleared first, so a failed or missing connection never shows
        // stale remote items.
        RemoteRoots.Clear();
        RemoteMessage = string.Empty;

        if (_directoryBrowser is null || SelectedProfile is null)
        {
            RemoteMessage = "Selecione uma conexão para consultar o servidor.";
            return;
        }

        // Cancels any listing still running before starting a new one.
        _remoteCts?.Cancel();
        _remoteCts = new CancellationTokenSource();
        var token = _remoteCts.Token;

        IsLoadingRemote = true;
        try
        {
            var roots = await FsNode.LoadRemoteRootAsync(_directoryBrowser, SelectedProfile, TargetRemotePath, token).ConfigureAwait(true);
            // A listing that was superseded while awaiting adds nothing, so only the newest
            // request fills RemoteRoots.
            if (token.IsCancellationRequested) return;
            foreach (var r in roots)
                RemoteRoots.Add(r);
            // An empty or missing remote folder is reported, since everything would then be sent
            // as new.
            if (roots.Count == 0)
                RemoteMessage = "O diretório remoto está vazio (ou ainda não existe): tudo será enviado como novo.";
        }
        catch (OperationCanceledException)
        {
            // navegação saiu desta etapa: ignora silenciosamente
        }
        catch (Exception ex)
        {
            // Server failures stay inside the panel message and do not touch wizard validation.
            RemoteMessage = $"Não foi possível listar o servidor: {ex.Message}";
        }
        finally
        {
            IsLoadingRemote = false;
        }
    }

    // ---------- Exclusões (etapa 5) ----------
    public ObservableCollection<string> InclusionRules { get; } = new();
    /// <summary>
    /// Path exceptions and pattern entries together; ExclusionEntry.IsPath tells them apart when
    /// removing.
    /// </summary>
    public ObservableCollection<ExclusionEntry> Exclusions { get; } = new();

    public string NewExclusionText
    {
        get => _newExclusionText;
        // Raises CanExecuteChanged so AddExclusionCommand follows the text.
        set { if (SetProperty(ref _newExclusionText, value)) AddExclusionCommand.RaiseCanExecuteChanged(); }
    }
    private string _newExclusionText = string.Empty;

    public string PresetMessage
    {
        get => _presetMessage;
        private set => SetProperty(ref _presetMessage, value);
    }
    private string _presetMessage = string.Empty;

    /// <summary>
    /// Pattern entries are the source for the task's ExclusionPatterns, which SyncPatterns and
    /// SyncSelectionToTask derive from this list.
    /// </summary>
    private readonly List<ExclusionEntry> _patternEntries = new();

    /// <summary>
    /// Each pattern entry calls SyncPatterns when it changes, so editing an entry's text updates
    /// the task at once.
    /// </summary>
    private ExclusionEntry NewPatternEntry(string pattern) =>
        new(pattern, isPath: false, changed: _ => SyncPatterns());

    private void SyncPatterns()
    {
        // Trims each entry and drops blanks. Example: " .env ", "" and "vendor/" become ".env" and
        // "vendor/".
        _task.ExclusionPatterns = _patternEntries.Select(e => e.Text.Trim())
            .Where(t => t.Length > 0).ToList();
        // The pattern edit counts as an edit, and the sensitive-file warning depends on the
        // patterns, so it is raised too.
        Edited();
        OnPropertyChanged(nameof(SensitiveWarning));
        OnPropertyChanged(nameof(SensitiveIsRisk));
    }

    private void AddExclusion()
    {
        var text = NewExclusionText.Trim().Replace('\\', '/');
        if (text.Length == 0) return;
        if (!_patternEntries.Any(e => e.Text.Equals(text, StringComparison.OrdinalIgnoreCase)))
        {
            _patternEntries.Add(NewPatternEntry(text));
            SyncPatterns();
            RebuildExclusions();
        }
        NewExclusionText = string.Empty;
    }

    private void RemoveExclusion(ExclusionEntry? entry)
    {
        if (entry is null) return;
        // A path exception is removed by checking that path again in the selection; the Changed
        // event then rebuilds the list.
        if (entry.IsPath)
        {
            _selection.SetChecked(entry.Text, true);
            return;
        }
        // Pattern entries are removed from the backing list, then the task patterns and the
        // display list are rebuilt.
        _patternEntries.Remove(entry);
        SyncPatterns();
        RebuildExclusions();
    }

    private void ExecuteApplyPresetExclusions()
    {
        // Without a chosen preset there are no patterns to add, so only a hint is shown.
        if (FrameworkPreset == WebFrameworkPreset.None)
        {
            PresetMessage = "Selecione uma predefinição (WordPress, Laravel, Node.js, .NET ou SPA) para aplicar suas regras recomendadas.";
            return;
        }

        // Counts only patterns not already present (case-insensitive), so applying the same preset
        // twice reports 0 the second time.
        var added = 0;
        foreach (var pattern in Infrastructure.Ftp.FtpFrameworkPresetHelper.GetPresetExclusionPatterns(FrameworkPreset))
        {
            if (!_patternEntries.Any(e => e.Text.Equals(pattern, StringComparison.OrdinalIgnoreCase)))
            {
                _patternEntries.Add(NewPatternEntry(pattern));
                added++;
            }
        }

        SyncPatterns();
        RebuildExclusions();
        // PresetMessage doubles as the status line for preset and webhook actions.
        PresetMessage = $"{added} regra(s) recomendada(s) adicionada(s) para {FrameworkPreset}.";
    }

    public string SensitiveWarning
    {
        get
        {
            // Substring checks over the raw entry texts. Example: with patterns "*.log" only and a
            // node_modules folder directly under the source, both names are missing and the
            // warning lists ".env e node_modules".
            var texts = _patternEntries.Select(e => e.Text).ToList();
            var missing = new List<string>();
            if (!texts.Any(t => t.Contains(".env", StringComparison.OrdinalIgnoreCase))) missing.Add(".env");
            // node_modules is demanded only when such a folder exists directly under the source
            // root.
            if (!texts.Any(t => t.Contains("node_modules", StringComparison.OrdinalIgnoreCase))
                && System.IO.Directory.Exists(SourceLocalPath)
                && System.IO.Directory.Exists(System.IO.Path.Combine(SourceLocalPath, "node_modules")))
                missing.Add("node_modules");
            return missing.Count > 0
                ? $"Atenção: {string.Join(" e ", missing)} não está nas exceções. Arquivos sensíveis (.env) e diretórios de dependências (node_modules, vendor) normalmente não devem ser enviados ao servidor."
                : "Arquivos sensíveis como .env estão protegidos pelas exceções. A seleção salva define o escopo permitido; o checklist continua obrigatório em cada execução manual.";
        }
    }

    /// <summary>
    /// Derived from the warning's leading word, so rewording that text changes this flag and the
    /// review warning that depends on it.
    /// </summary>
    public bool SensitiveIsRisk => SensitiveWarning.StartsWith("Atenção");

    // ---------- Prévia (da seleção REAL aplicada à origem local) ----------
    public int PreviewIncluded => _previewIncluded;
    public int PreviewIgnored => _previewIgnored;
    public string PreviewText => _previewText;
    private int _previewIncluded;
    private int _previewIgnored;
    /// <summary>
    /// Total size of the kept files, shown by PreviewSummary.
    /// </summary>
    private long _previewBytes;
    private string _previewText = string.Empty;

    /// <summary>
    /// Without any inclusion, the summary states that nothing would sync rather than showing
    /// counts.
    /// </summary>
    public string PreviewSummary => _selection.HasSelection
        ? $"{_previewIncluded} arquivo(s) ({FsNode.FormatSize(_previewBytes)}) seriam considerados; {_previewIgnored} arquivo(s) da seleção são ignorados pelas exceções."
        : "Sem inclusões: nenhum arquivo seria sincronizado.";

    public async Task UpdatePreviewAsync()
    {
        // A missing source or an empty selection resets every preview value to zero or empty and
        // skips scanning.
        if (!System.IO.Directory.Exists(SourceLocalPath) || !_selection.HasSelection)
        {
            _previewIncluded = 0;
            _previewIgnored = 0;
            _previewBytes = 0;
            _previewText = string.Empty;
            RaisePreview();
            return;
        }

        // prévia FIEL: cadeia REAL de filtragem da execução — seleção
        // persistente (inclusões/exceções por caminho) + padrões de exclusão
        // + exclusões recomendadas do framework.
        var root = SourceLocalPath;
        // Snapshots into locals before Task.Run, so the background scan never reads the view
        // model's collections while they change.
        var inc = _selection.Includes.ToList();
        var exc = _selection.Excludes.ToList();
        var patterns = _task.ExclusionPatterns.ToList();
        var preset = _task.FrameworkPreset;
        try
        {
            var (included, ignored, bytes, text) = await System.Threading.Tasks.Task.Run(() =>
            {
                // The first scan applies only the path selection; the second adds the resolved
                // exclusions. ignored is the difference. Example: 120 files in scope and 95 kept
                // give 95 included and 25 ignored.
                var all = FtpComparisonEngine.ScanLocalFiles(root, inc, exc, PathFilter.Empty);
                var effectiveExclusions = Infrastructure.Ftp.FtpFrameworkPresetHelper.ResolveAllExclusions(patterns, preset, root);
                // With no effective exclusions the same empty filter is reused, so both scans
                // agree and nothing is counted as ignored.
                var filter = effectiveExclusions.Count > 0
                    ? new PathFilter(effectiveExclusions, null, false, true)
                    : PathFilter.Empty;
                var kept = FtpComparisonEngine.ScanLocalFiles(root, inc, exc, filter);
                // The listing is sorted case-insensitively, capped at the first 300 paths and
                // prefixed with "+ ".
                var lines = kept.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase).Take(300).Select(k => "+ " + k);
                var listing = string.Join(Environment.NewLine, lines);
                // Example: 420 kept files show 300 lines plus a note about 120 more.
                if (kept.Count > 300)
                    listing += $"{Environment.NewLine}… e mais {kept.Count - 300} arquivo(s)";
                // Bytes are the sum of Length over the kept entries only.
                return (kept.Count, all.Count - kept.Count, kept.Values.Sum(f => f.Length), listing);
            }).ConfigureAwait(true);
            _previewIncluded = included;
            _previewIgnored = ignored;
            _previewBytes = bytes;
            _previewText = text;
        }
        catch (Exception ex)
        {
            // On failure only the text is replaced; the counts keep their previous values.
            _previewText = $"Não foi possível calcular a prévia: {ex.Message}";
        }

        RaisePreview();
    }

    /// <summary>
    /// Preview numbers appear in the review as well, so the review sections and warnings are raised
    /// along with them.
    /// </summary>
    private void RaisePreview()
    {
        foreach (var p in new[] { nameof(PreviewIncluded), nameof(PreviewIgnored), nameof(PreviewText), nameof(PreviewSummary), nameof(ReviewSections), nameof(ReviewWarnings) })
            OnPropertyChanged(p);
    }

    // ---------- Revisão (tabela agrupada) ----------
    // Todas as seções vêm de dados REAIS do ViewModel. Editar volta à etapa
    // certa via EditStepCommand.
    public IReadOnlyList<ReviewSection> ReviewSections
    {
        get
        {
            // A dash is used when no profile is chosen, so the connection line never dereferences
            // null.
            var protocolName = SelectedProfile is null ? "—" : ProtocolLabel(SelectedProfile.Protocol);
            // Each section carries the number of the step its data comes from, which the review
            // edit links pass to EditStepCommand. The whole array is rebuilt on every read.
            return new[]
            {
                new ReviewSection("Tarefa", 1, new[]
                {
                    new ReviewLine("Nome", Name, false),
                    new ReviewLine("Descrição", string.IsNullOrWhiteSpace(Description) ? "(sem descrição)" : Description, false),
                    new ReviewLine("Conexão", SelectedProfile is null ? "(nenhuma)" : $"{SelectedProfile.Name} — {protocolName} — {SelectedProfile.Host}:{SelectedProfile.Port}", false)
                }),
                new ReviewSection("Caminhos", 2, new[]
                {
                    new ReviewLine("Origem local", SourceLocalPath, false),
                    new ReviewLine("Destino remoto", TargetRemotePath, false),
                    new ReviewLine("Pasta local", string.IsNullOrEmpty(_localCheckText) ? "Não verificada." : _localCheckText, _localCheck == PathCheckState.Error),
                    new ReviewLine("Destino no servidor", _remoteCheckText.Length == 0 ? "Ainda não verificado." : _remoteCheckText, _remoteCheck != PathCheckState.Ok)
                }),
                new ReviewSection("Método", 3, new[]
                {
                    new ReviewLine("Método", SelectedMethodChoice?.Label ?? "—", false),
                    new ReviewLine("Comparação", $"{SelectedStrategy.Label} (tolerância {TimestampToleranceSeconds}s)", false)
                }),
                new ReviewSection("Escopo persistente", 4, new[]
                {
                    new ReviewLine("Incluídos", _selection.Includes.Count == 0 ? "(nenhum)" : string.Join(", ", _selection.Includes), _selection.Includes.Count == 0),
                    new ReviewLine("Exceções por caminho", _selection.Excludes.Count == 0 ? "(nenhuma)" : string.Join(", ", _selection.Excludes), false),
                    new ReviewLine("Resultado da prévia", PreviewSummary, false)
                }),
                new ReviewSection("Exclusões e proteções", 5, new[]
                {
                    new ReviewLine("Padrões de exclusão", _task.ExclusionPatterns.Count == 0 ? "(nenhum)" : string.Join(", ", _task.ExclusionPatterns), false),
                    new ReviewLine("Checklist com aprovação", "obrigatório", false),
                    new ReviewLine("Backup antes de sobrescrever", BackupBeforeOverwrite ? "sim" : "não", false),
                    new ReviewLine("Proibir exclusões remotas", ProhibitRemoteDeletions ? "sim" : "não", !ProhibitRemoteDeletions),
                    new ReviewLine("Upload atômico", UseAtomicUpload ? "sim" : "não", false)
                })
            };
        }
    }

    /// <summary>
    /// Built fresh on each read from the selection, the check states, the method, the protocol and
    /// the sensitive-file warning. Mirroring adds exactly one of its two messages depending on
    /// ProhibitRemoteDeletions.
    /// </summary>
    public IReadOnlyList<string> ReviewWarnings
    {
        get
        {
            var w = new List<string>();
            if (!_selection.HasSelection)
                w.Add("Nenhuma pasta ou arquivo selecionado.");
            if (_remoteCheck != PathCheckState.Ok)
                w.Add("O destino remoto ainda não foi confirmado no servidor.");
            if (_localCheck == PathCheckState.Error)
                w.Add("A pasta local de origem não está acessível.");
            if (IsMirror && !ProhibitRemoteDeletions)
                w.Add("Espelhamento com exclusões remotas permitidas: arquivos do servidor poderão ser excluídos após confirmação no checklist.");
            if (IsMirror && ProhibitRemoteDeletions)
                w.Add("Espelhamento com exclusões remotas bloqueadas: arquivos órfãos no servidor serão apenas mantidos.");
            if (IsDownload)
                w.Add("Método de download: arquivos locais poderão ser substituídos pelos do servidor.");
            if (SelectedProfile?.Protocol == FtpProtocol.FtpPlain)
                w.Add("A conexão usa FTP sem criptografia: credenciais e arquivos trafegam em texto puro.");
            if (SensitiveIsRisk)
                w.Add(SensitiveWarning);
            return w;
        }
    }

    // ---------- Perfis e webhook ----------
    private async Task LoadProfilesAsync()
    {
        try
        {
            // Resumes on the UI context before filling AvailableProfiles, which the view is bound
            // to.
            var allProfiles = await _connectionService.GetAllAsync().ConfigureAwait(true);
            AvailableProfiles.Clear();
            foreach (var p in allProfiles)
                AvailableProfiles.Add(p);

            // A stored profile Id is matched against the loaded list. If that profile is gone,
            // FirstOrDefault yields null and step 1 fails until another is picked.
            if (_task.ConnectionProfileId != Guid.Empty)
            {
                SelectedProfile = AvailableProfiles.FirstOrDefault(p => p.Id == _task.ConnectionProfileId);
            }
            else if (AvailableProfiles.Count == 1)
            {
                // T1: exatamente uma conexão → preseleciona
                SelectedProfile = AvailableProfiles.First();
            }
        }
        catch (Exception ex)
        {
            // A load failure is shown as a general error on whatever step is current.
            _errorField = string.Empty;
            _validationStep = Step;
            ValidationMessage = $"Erro ao carregar as conexões: {ex.Message}";
        }
    }

    private async Task ExecuteTestWebhookAsync()
    {
        // Reports in PresetMessage and returns early for a blank URL or a missing service, so
        // nothing is sent.
        if (string.IsNullOrWhiteSpace(WebhookUrl))
        {
            PresetMessage = "Informe a URL do webhook antes do teste de disparo.";
            return;
        }

        if (_notificationService is null)
        {
            PresetMessage = "Serviço de notificação indisponível.";
            return;
        }

        try
        {
            // Sends the test with the currently edited URL and type; the task is not saved for
            // this.
            await _notificationService.SendTestWebhookAsync(WebhookUrl, WebhookType).ConfigureAwait(true);
            PresetMessage = $"Notificação de teste enviada ao canal {WebhookType}.";
        }
        catch (Exception ex)
        {
            PresetMessage = $"Falha ao disparar o webhook: {ex.Message}";
        }
    }

    // ---------- Salvamento final único ----------
    // Copia seleção persistente + padrões consolidados para _task e grava
    // (upsert por Id). Única gravação do assistente.
    private void SyncSelectionToTask()
    {
        // Fresh lists from the selection model replace the task's lists, so later selection
        // changes do not alter what was handed to the service.
        _task.IncludedRelativePaths = _selection.Includes.ToList();
        _task.ExcludedRelativePaths = _selection.Excludes.ToList();
        _task.ExclusionPatterns = _patternEntries.Select(e => e.Text.Trim())
            .Where(t => t.Length > 0).ToList();
    }

    private async Task ExecuteSaveAsync()
    {
        // Validação completa ANTES de gravar: cada etapa por completo (nome,
        // conexão, origem/destino e seleção persistente vazia).
        for (var s = 1; s <= 4; s++)
        {
            // Steps 1 to 4 hold all the rules; on the first failure the wizard moves to that step,
            // shows its error and stops.
            if (!TryValidate(s))
            {
                Step = s;
                TryValidate(s);
                return;
            }
        }

        // All rules passed, so any leftover message is cleared before the remote round.
        ClearValidation();

        // Stays true for the whole save and is reset in finally, including on early return.
        IsSaving = true;
        try
        {
            // Aceite de destino remoto não confirmado: verificação de rede
            // ASSÍNCRONA no salvar (a UI nunca travou esperando o servidor).
            // Se o servidor estiver indisponível, o aceite explícito é pedido
            // uma vez e o salvamento confirmado repete sem nova pergunta.
            if (!_remoteUnverifiedAcknowledged && _directoryBrowser is not null && SelectedProfile is not null)
            {
                // A destination already confirmed as Ok is not queried again.
                if (_remoteCheck != PathCheckState.Ok)
                    await CheckRemoteAsync().ConfigureAwait(true);

                if (_remoteCheck != PathCheckState.Ok)
                {
                    // The first save with an unconfirmed destination only records consent and
                    // returns; a second click with no edit in between passes this block.
                    _remoteUnverifiedAcknowledged = true;
                    _errorField = string.Empty;
                    // The message is attributed to step 2, so that header shows Error while the
                    // user stays on the current step.
                    _validationStep = 2;
                    ValidationMessage = $"{_remoteCheckText} Corrija o caminho ou clique em Salvar tarefa novamente para gravar mesmo assim (destino NÃO confirmado).";
                    RefreshSteps();
                    return;
                }
            }

            SyncSelectionToTask();
            // Non-null here because step 1 validation, which requires a profile, passed above.
            _task.ConnectionProfileId = SelectedProfile!.Id;
            // A new task (Guid.Empty) gets its own id, so two new tasks never share one record.
            if (_task.Id == Guid.Empty) _task.Id = Guid.NewGuid();

            // The only write of the wizard; every earlier step changed only the in-memory task.
            await _taskService.SaveAsync(_task).ConfigureAwait(true);

            // OnSaved is raised before RequestClose, so listeners can refresh before the window
            // closes.
            OnSaved?.Invoke();
            RequestClose?.Invoke();
        }
        catch (Exception ex)
        {
            // A failed save keeps the window open and shows a general error on the current step.
            _errorField = string.Empty;
            _validationStep = Step;
            ValidationMessage = $"Erro ao salvar tarefa FTP: {ex.Message}";
        }
        finally
        {
            // Runs on every exit path, including the acknowledgement return and failures.
            IsSaving = false;
        }
    }

    // ---------- Comandos ----------
    public RelayCommand BackCommand { get; }
    public RelayCommand NextCommand { get; }
    public RelayCommand<int> NavigateCommand { get; }
    public RelayCommand<int> EditStepCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand SaveCommand { get; }
    public RelayCommand RetryTreeCommand { get; }
    public RelayCommand RetryRemoteCommand { get; }
    public RelayCommand BrowseRemoteCommand { get; }
    public RelayCommand BrowseLocalFolderCommand { get; }
    public RelayCommand CheckLocalCommand { get; }
    public RelayCommand CheckRemoteCommand { get; }
    public RelayCommand ClearSelectionCommand { get; }
    public RelayCommand ApplyPresetExclusionsCommand { get; }
    public RelayCommand TestWebhookCommand { get; }
    public RelayCommand AddExclusionCommand { get; }
    public RelayCommand<ExclusionEntry> RemoveExclusionCommand { get; }
    public RelayCommand<string> RemoveInclusionCommand { get; }
    public RelayCommand RefreshPreviewCommand { get; }

    // ---------- Eventos de encerramento ----------
    public event Action? OnSaved;
    /// <summary>
    /// Raised only after a successful save.
    /// </summary>
    public event Action? RequestClose;
    /// <summary>
    /// Raised by CancelCommand; nothing is written.
    /// </summary>
    public event Action? RequestCancel;
}
