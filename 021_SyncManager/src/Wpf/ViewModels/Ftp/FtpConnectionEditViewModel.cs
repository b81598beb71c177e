/*
 * Edits an FTP connection profile through a three-step wizard. The property setters write straight
 * into the shared profile object and call Touched, which clears any pending unverified-save
 * confirmation and refreshes the test indicators. Moving forward runs ValidateStepCore for steps 1
 * and 2 and records the failing field and step, which drive the error flags and the step states.
 * Entering step 3 starts RunTestAsync: it stores a signature of the connection parameters and runs
 * a diagnostics view model built from a clone of the profile and the password. TestPassed holds
 * only while that signature still matches, and saving without a passed test needs a second click.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SyncManager.Application.Ftp;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp
{
    /// <summary>
    /// Assistente de conexão FTP/FTPS em três etapas: dados gerais, segurança e
    /// teste de conectividade. Salvar uma conexão que não passou no teste exige
    /// uma confirmação explícita do operador.
    /// </summary>
    public sealed class FtpConnectionEditViewModel : ObservableObject
    {
        /// <summary>
        /// Upper bound for step numbers, used by the commands, by NavigateTo and by the step-3
        /// checks.
        /// </summary>
        public const int LastStep = 3;

        private readonly IFtpConnectionService _connectionService;
        private readonly Func<FtpConnectionProfile, string, FtpDiagnosticsViewModel> _diagnosticsViewModelFactory;
        private readonly IFtpNotificationService? _notificationService;
        private readonly Func<FtpConnectionProfile, string, FtpRemotePickerViewModel>? _browserFactory;
        /// <summary>
        /// Set once in the constructor: a profile with no credential identifier counts as new. It
        /// only changes WindowTitle.
        /// </summary>
        private readonly bool _isNew;
        private FtpConnectionProfile _profile;
        private string _password = string.Empty;
        /// <summary>
        /// Set by the Password setter and cleared after the stored password loads. ExecuteSaveAsync
        /// hands the password to SaveAsync only while this is true.
        /// </summary>
        private bool _isPasswordModified;
        private bool _isSaving;
        private int _step = 1;
        /// <summary>
        /// Holds the step whose message is shown: 1 or 2 for field errors, 3 for the save
        /// confirmation or the current step for a save failure. RefreshSteps marks that step as
        /// Error, and Touched rechecks it only for 1 and 2.
        /// </summary>
        private int _validationStep;        // 0 = sem erros na etapa atual
        private string _validationMessage = string.Empty;
        /// <summary>
        /// Name of the property that failed validation. The HasXxxError flags compare against it,
        /// and it is empty for messages that are not field errors.
        /// </summary>
        private string _errorField = string.Empty;
        private FtpDiagnosticsViewModel? _diagnostics;
        /// <summary>
        /// Captured before diagnostics start, so any edit made during or after the run makes
        /// TestPassed false.
        /// </summary>
        private string? _testedSignature;    // assinatura dos parâmetros efetivamente testados
        /// <summary>
        /// First save click without a passed test sets this; a second click then saves anyway.
        /// Touched and RunTestAsync reset it, so any edit requires both clicks again.
        /// </summary>
        private bool _unverifiedConfirmed;

        /// <summary>
        /// SelectedProtocol searches this list with First, so every FtpProtocol the profile can
        /// hold must have an entry here, otherwise the getter throws InvalidOperationException.
        /// </summary>
        public IReadOnlyList<ProtocolOption> ProtocolOptions { get; } = new ProtocolOption[]
        {
            new(FtpProtocol.FtpsExplicit, "FTPS explícito (TLS)"),
            new(FtpProtocol.FtpsImplicit, "FTPS implícito (porta 990)"),
            new(FtpProtocol.FtpPlain, "FTP sem criptografia (inseguro)")
        };

        /// <summary>
        /// Same rule as ProtocolOptions: SelectedTransferMode uses First, so each transfer mode in
        /// use needs an entry.
        /// </summary>
        public IReadOnlyList<TransferModeOption> TransferModeOptions { get; } = new[]
        {
            new TransferModeOption(FtpTransferMode.Passive, "Passivo (PASV) — recomendado com firewall/NAT"),
            new TransferModeOption(FtpTransferMode.Active, "Ativo (PORT)")
        };

        public ObservableCollection<FtpWebhookType> AvailableWebhookTypes { get; } = new ObservableCollection<FtpWebhookType>
        {
            FtpWebhookType.Teams,
            FtpWebhookType.Slack,
            FtpWebhookType.Discord,
            FtpWebhookType.GenericJson
        };

        /// <summary>
        /// The diagnostics and browser factories receive a clone of the profile plus the current
        /// password. A null browserFactory keeps OpenBrowserCommand disabled. A null
        /// notificationService is reported only when a webhook test is attempted.
        /// </summary>
        public FtpConnectionEditViewModel(FtpConnectionProfile profile, IFtpConnectionService connectionService, Func<FtpConnectionProfile, string, FtpDiagnosticsViewModel> diagnosticsViewModelFactory, IFtpNotificationService? notificationService = null, Func<FtpConnectionProfile, string, FtpRemotePickerViewModel>? browserFactory = null)
        {
            _profile = profile;
            _isNew = string.IsNullOrEmpty(profile.CredentialIdentifier);
            _connectionService = connectionService;
            _diagnosticsViewModelFactory = diagnosticsViewModelFactory;
            _notificationService = notificationService;
            _browserFactory = browserFactory;

            Steps = new ObservableCollection<WizardStepItem>
            {
                new WizardStepItem(1, "Geral"),
                new WizardStepItem(2, "Segurança"),
                new WizardStepItem(3, "Testar conexão")
            };
            // Sets the initial states: step 1 Current, steps 2 and 3 Pending, because nothing has
            // been validated and Diagnostics is still null.
            RefreshSteps();

            // The CanExecute predicates read Step. They are re-queried because the Step setter
            // raises CanExecuteChanged on both commands.
            BackCommand = new RelayCommand(GoBack, () => Step > 1);
            NextCommand = new RelayCommand(GoNext, () => Step < LastStep);
            NavigateCommand = new RelayCommand<int>(NavigateTo);
            CancelCommand = new RelayCommand(() => { RequestCancel?.Invoke(); });
            // Can be run from any step: RunTestAsync first validates steps 1 and 2 and jumps to
            // whichever fails.
            RunTestCommand = new RelayCommand(async () => await RunTestAsync());
            // Enabled only while the last test passed with the current parameters and a browser
            // factory exists. Touched and RaiseTestState refresh this.
            OpenBrowserCommand = new RelayCommand(OpenBrowser, () => TestPassed && _browserFactory != null);
            SaveCommand = new RelayCommand(async () => await ExecuteSaveAsync());
            TestDefaultWebhookCommand = new RelayCommand(async () => await ExecuteTestDefaultWebhookAsync());

            // Not awaited, so the stored password can appear after the window opens. It writes the
            // backing field so loading doesn't count as an edit.
            _ = LoadExistingPasswordAsync();
        }

        // ------------------------------------------------------------------
        // Dados editados
        // ------------------------------------------------------------------
        public FtpConnectionProfile Profile
        {
            get => _profile;
            set => SetProperty(ref _profile, value);
        }

        public string Name
        {
            get => _profile.Name;
            // The equality check keeps re-assigning the same value from invalidating the test.
            // Touched raises PropertyChanged under this property's name through CallerMemberName.
            set { if (_profile.Name != value) { _profile.Name = value; Touched(); } }
        }

        public string Host
        {
            get => _profile.Host;
            set { if (_profile.Host != value) { _profile.Host = value; Touched(); } }
        }

        public int Port
        {
            get => _profile.Port;
            set { if (_profile.Port != value) { _profile.Port = value; Touched(); } }
        }

        public string Username
        {
            get => _profile.Username;
            set { if (_profile.Username != value) { _profile.Username = value; Touched(); } }
        }

        public string DefaultRemotePath
        {
            get => _profile.DefaultRemotePath;
            set { if (_profile.DefaultRemotePath != value) { _profile.DefaultRemotePath = value; Touched(); } }
        }

        public FtpProtocol Protocol
        {
            get => _profile.Protocol;
            set
            {
                // Returning on an unchanged value keeps the port suggestion and Touched from
                // running when a selector re-sends the current protocol.
                if (_profile.Protocol == value) { return; }
                _profile.Protocol = value;

                // Sugere a porta conforme o protocolo (implícito → 990, nos demais 21),
                // apenas quando ainda há o valor padrão para não sobrescrever escolha do operador.
                if (value == FtpProtocol.FtpsImplicit && Port == 21)
                {
                    // Goes through the Port setter, so Port raises its own change notification and
                    // Touched. Example: switching from explicit on 21 gives 990; switching back
                    // gives 21; a custom 2121 is left alone.
                    Port = 990;
                }
                else if (value != FtpProtocol.FtpsImplicit && Port == 990)
                {
                    Port = 21;
                }

                // These three are computed from Protocol, so the bound view only sees them change
                // when they are raised here.
                OnPropertyChanged(nameof(SelectedProtocol));
                OnPropertyChanged(nameof(IsPlainFtp));
                OnPropertyChanged(nameof(ProtocolRecommendation));
                Touched();
            }
        }

        public ProtocolOption SelectedProtocol
        {
            // Throws if Protocol has no matching entry in ProtocolOptions.
            get => ProtocolOptions.First(o => o.Protocol == Protocol);
            // A null selection is ignored and the current protocol stays.
            set { if (value != null) { Protocol = value.Protocol; } }
        }

        public bool IsPlainFtp => Protocol == FtpProtocol.FtpPlain;

        public string ProtocolRecommendation => IsPlainFtp
            ? "Atenção: FTP sem TLS envia usuário, senha e arquivos em texto puro pela rede. Use somente em redes confiáveis; prefira FTPS."
            : "Utilize FTPS para criptografar as transferências. FTP sem TLS não protege as credenciais em trânsito.";

        public string Password
        {
            get => _password;
            // SetProperty returns true only on a real change. That marks the password for saving,
            // and because the password is part of Signature, it also invalidates the test.
            set { if (SetProperty(ref _password, value)) { _isPasswordModified = true; Touched(); } }
        }

        public FtpTransferMode TransferMode
        {
            get => _profile.TransferMode;
            set { if (_profile.TransferMode != value) { _profile.TransferMode = value; OnPropertyChanged(nameof(SelectedTransferMode)); Touched(); } }
        }

        public TransferModeOption SelectedTransferMode
        {
            // Same lookup rule as SelectedProtocol: an unlisted mode makes First throw.
            get => TransferModeOptions.First(o => o.Mode == TransferMode);
            set { if (value != null) { TransferMode = value.Mode; } }
        }

        public bool RequireTls12OrHigher
        {
            get => _profile.RequireTls12OrHigher;
            set { if (_profile.RequireTls12OrHigher != value) { _profile.RequireTls12OrHigher = value; Touched(); } }
        }

        public bool CertificatePinning
        {
            get => _profile.CertificatePinning;
            set { if (_profile.CertificatePinning != value) { _profile.CertificatePinning = value; Touched(); } }
        }

        public string ExpectedCertificateThumbprint
        {
            get => _profile.ExpectedCertificateThumbprint;
            set { if (_profile.ExpectedCertificateThumbprint != value) { _profile.ExpectedCertificateThumbprint = value; Touched(); } }
        }

        public int TimeoutSeconds
        {
            get => _profile.TimeoutSeconds;
            set { if (_profile.TimeoutSeconds != value) { _profile.TimeoutSeconds = value; Touched(); } }
        }

        public int MaxParallelConnections
        {
            get => _profile.MaxParallelConnections;
            set { if (_profile.MaxParallelConnections != value) { _profile.MaxParallelConnections = value; Touched(); } }
        }

        public bool PreserveModTime
        {
            get => _profile.PreserveModTime;
            set { if (_profile.PreserveModTime != value) { _profile.PreserveModTime = value; Touched(); } }
        }

        public bool SendKeepAlive
        {
            get => _profile.SendKeepAlive;
            set { if (_profile.SendKeepAlive != value) { _profile.SendKeepAlive = value; Touched(); } }
        }

        public string DefaultWebhookUrl
        {
            // A null URL is shown as empty. Assigning empty stores an empty string, not null.
            get => _profile.DefaultWebhookUrl ?? string.Empty;
            set { if (_profile.DefaultWebhookUrl != value) { _profile.DefaultWebhookUrl = value; Touched(); } }
        }

        public FtpWebhookType DefaultWebhookType
        {
            get => _profile.DefaultWebhookType;
            set { if (_profile.DefaultWebhookType != value) { _profile.DefaultWebhookType = value; Touched(); } }
        }

        public bool IsSaving
        {
            get => _isSaving;
            set => SetProperty(ref _isSaving, value);
        }

        // Qualquer alteração invalida o teste anterior: é preciso testar de novo.
        private void Touched([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        {
            OnPropertyChanged(name);
            _unverifiedConfirmed = false;
            OnPropertyChanged(nameof(TestPassed));
            OnPropertyChanged(nameof(TestStatusText));
            OnPropertyChanged(nameof(SaveButtonText));
            OpenBrowserCommand.RaiseCanExecuteChanged();
            // Only field errors from steps 1–2 are rechecked. The step-3 save confirmation message
            // stays until validation is cleared or rerun.
            if (_validationStep >= 1 && _validationStep <= 2)
            {
                // Revalida o campo em foco para limpar o erro assim que corrigido.
                var error = ValidateStepCore(_validationStep).error;
                if (error == null || _errorField != ValidateStepCore(_validationStep).errorField)
                {
                    ClearValidation();
                }
            }
        }

        // ------------------------------------------------------------------
        // Assistente
        // ------------------------------------------------------------------
        public ObservableCollection<WizardStepItem> Steps { get; }

        public int Step
        {
            get => _step;
            private set
            {
                // Nothing is raised when the step doesn't change. Otherwise every step-dependent
                // text and flag is refreshed, along with the step states and the back/next
                // availability.
                if (!SetProperty(ref _step, value)) { return; }
                foreach (var name in new[] { nameof(IsStep1), nameof(IsStep2), nameof(IsStep3), nameof(StepTitle),
                    nameof(IsLastStep), nameof(IsNotLastStep), nameof(StepLabel), nameof(StepHeading),
                    nameof(StepDescription), nameof(FooterNote), nameof(NextButtonText) })
                {
                    OnPropertyChanged(name);
                }
                RefreshSteps();
                BackCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsStep1 => _step == 1;
        public bool IsStep2 => _step == 2;
        public bool IsStep3 => _step == LastStep;

        public bool IsLastStep => _step == LastStep;
        public bool IsNotLastStep => _step != LastStep;

        /// <summary>
        /// Indexes Steps by number minus one. This relies on Step staying within 1..LastStep, which
        /// the navigation guards ensure.
        /// </summary>
        public string StepTitle => Steps[_step - 1].Title;
        public string StepLabel => $"ETAPA {_step} DE {LastStep}";
        /// <summary>
        /// On step 3 the heading follows the test state. RaiseTestState re-raises StepHeading for
        /// that reason.
        /// </summary>
        public string StepHeading => _step switch
        {
            1 => "Dados da conexão",
            2 => "Segurança e autenticação",
            _ => TestHeading
        };

        public string StepDescription => _step switch
        {
            1 => "Defina um nome que permita reutilizar esta conexão em diferentes tarefas.",
            2 => "Informe as credenciais e as proteções aplicadas à sessão. A senha é guardada com a proteção do Windows, fora do banco de dados.",
            _ => "Os testes abaixo verificam resolução de nome, criptografia, autenticação e leitura do diretório remoto, usando exatamente os dados informados."
        };

        public string WindowTitle => _isNew ? "Nova conexão FTP" : "Editar conexão FTP";

        public string WindowSubtitle => _step switch
        {
            1 => "Informações básicas do servidor remoto",
            2 => "Autenticação e segurança",
            _ => "Verificação de acesso antes de salvar"
        };

        public string FooterNote => _step switch
        {
            1 => "Os dados são guardados somente ao final do assistente.",
            2 => "A validação do certificado TLS é sempre aplicada: certificados inválidos são recusados.",
            _ => TestPassed ? "Conexão validada com os parâmetros atuais." : "Salvar sem testar registra a conexão como NÃO validada."
        };

        public string NextButtonText => _step == 2 ? "Testar conexão →" : "Avançar →";

        public string ValidationMessage
        {
            get => _validationMessage;
            private set { if (SetProperty(ref _validationMessage, value)) { OnPropertyChanged(nameof(HasValidationMessage)); } }
        }

        public bool HasValidationMessage => !string.IsNullOrEmpty(_validationMessage);

        public int ValidationStep => _validationStep;

        // Campo em destaque para a etapa com erro: alimenta os indicadores nas etapas 1–2.
        private void ClearValidation()
        {
            _validationStep = 0;
            ValidationMessage = string.Empty;
            OnPropertyChanged(nameof(ValidationStep));
            OnPropertyChanged(nameof(HasNameError));
            OnPropertyChanged(nameof(HasHostError));
            OnPropertyChanged(nameof(HasUserError));
            OnPropertyChanged(nameof(HasAdvancedError));
        }

        public bool HasNameError => HasValidationMessage && _errorField == nameof(Name);
        /// <summary>
        /// Host and Port share one indicator. The `or` pattern belongs to `is`, so this reads as
        /// HasValidationMessage &amp;&amp; (_errorField is Host or Port).
        /// </summary>
        public bool HasHostError => HasValidationMessage && _errorField is nameof(Host) or nameof(Port);
        public bool HasUserError => HasValidationMessage && _errorField == nameof(Username);
        /// <summary>
        /// One indicator covers the three advanced fields of step 2: timeout, parallel connections
        /// and thumbprint.
        /// </summary>
        public bool HasAdvancedError => HasValidationMessage && _errorField is nameof(TimeoutSeconds) or nameof(MaxParallelConnections) or nameof(ExpectedCertificateThumbprint);

        /// <summary>
        /// Precedence per step: current first, then a shown error, then earlier steps (Done if they
        /// validate now, else Pending), then step 3 Done if the test passed, else Pending. Example:
        /// on step 2 with a valid step 1 and no test, the states are Done, Current, Pending.
        /// </summary>
        private void RefreshSteps()
        {
            foreach (var step in Steps)
            {
                if (step.Number == _step)
                {
                    step.State = WizardStepState.Current;
                }
                else if (_validationStep == step.Number && HasValidationMessage)
                {
                    step.State = WizardStepState.Error;
                }
                else if (step.Number < _step)
                {
                    step.State = ValidateStep(step.Number) == null ? WizardStepState.Done : WizardStepState.Pending;
                }
                else if (step.Number == LastStep && TestPassed)
                {
                    step.State = WizardStepState.Done;
                }
                else
                {
                    step.State = WizardStepState.Pending;
                }
            }
        }

        /// <summary>
        /// Returns only the message and has no side effects, unlike TryValidate.
        /// </summary>
        public string? ValidateStep(int step) => ValidateStepCore(step).error;

        private (string? error, string errorField) ValidateStepCore(int step)
        {
            switch (step)
            {
                case 1:
                    if (string.IsNullOrWhiteSpace(Name)) { return ("Informe o nome da conexão.", nameof(Name)); }
                    if (string.IsNullOrWhiteSpace(Host)) { return ("Informe o servidor (host ou IP).", nameof(Host)); }
                    if (Host.Contains(' ') || Host.Contains("://")) { return ("O servidor deve ser apenas o nome ou IP, sem protocolo (ftp://) nem espaços.", nameof(Host)); }
                    if (Port is < 1 or > 65535) { return ("A porta deve estar entre 1 e 65535.", nameof(Port)); }
                    break;
                case 2:
                    if (string.IsNullOrWhiteSpace(Username)) { return ("Informe o usuário FTP.", nameof(Username)); }
                    if (TimeoutSeconds is < 1 or > 600) { return ("O timeout deve estar entre 1 e 600 segundos.", nameof(TimeoutSeconds)); }
                    if (MaxParallelConnections is < 1 or > 10) { return ("As conexões simultâneas devem estar entre 1 e 10.", nameof(MaxParallelConnections)); }
                    if (CertificatePinning && string.IsNullOrWhiteSpace(ExpectedCertificateThumbprint)) { return ("Informe o thumbprint esperado do certificado ou desative o Certificate Pinning.", nameof(ExpectedCertificateThumbprint)); }
                    break;
            }
            return (null, string.Empty);
        }

        /// <summary>
        /// Publishes the result: it records the field and step, sets the message, raises the flags
        /// and refreshes the states. A pass clears any error previously shown, even one from
        /// another step.
        /// </summary>
        private bool TryValidate(int step)
        {
            var (error, errorField) = ValidateStepCore(step);
            _errorField = errorField;
            _validationStep = error == null ? 0 : step;
            ValidationMessage = error ?? string.Empty;
            OnPropertyChanged(nameof(ValidationStep));
            OnPropertyChanged(nameof(HasNameError));
            OnPropertyChanged(nameof(HasHostError));
            OnPropertyChanged(nameof(HasUserError));
            OnPropertyChanged(nameof(HasAdvancedError));
            RefreshSteps();
            return error == null;
        }

        private void GoNext()
        {
            // The guard repeats the command's CanExecute, since Execute can be called while the
            // predicate is stale.
            if (Step >= LastStep) { return; }
            // Validates only the step being left; earlier steps were checked on the way forward.
            if (!TryValidate(Step)) { return; }
            // True only when moving from step 2 to 3. Captured before Step changes.
            var leavingTest = Step == 2;
            Step = Step + 1;
            if (leavingTest)
            {
                // Ao entrar no passo de teste, já inicia o diagnóstico com os dados atuais.
                _ = RunTestAsync();
            }
        }

        private void GoBack()
        {
            // Going back never needs valid data, so any error is dropped first.
            ClearValidation();
            if (Step > 1)
            {
                Step = Step - 1;
            }
        }

        private void NavigateTo(int target)
        {
            // Out-of-range or same-step targets are ignored.
            if (target is < 1 or > LastStep || target == Step) { return; }

            // Voltar entre etapas é livre; avançar exige que os dados anteriores sejam válidos.
            if (target > Step)
            {
                // Validates each step from the current one up to target−1. Example: from step 1
                // targeting 3 with an empty username, step 1 passes, step 2 fails, and the wizard
                // lands on step 2 with that error. Unlike GoNext, arriving on step 3 this way
                // doesn't start the test.
                for (var s = Step; s < target; s++)
                {
                    if (!TryValidate(s))
                    {
                        Step = s;
                        // Runs validation again after the step change so the message and step
                        // states are set for the step now shown.
                        TryValidate(s);
                        return;
                    }
                }
            }
            else
            {
                ClearValidation();
            }
            Step = target;
        }

        public RelayCommand BackCommand { get; }
        public RelayCommand NextCommand { get; }
        public RelayCommand<int> NavigateCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand RunTestCommand { get; }
        public RelayCommand OpenBrowserCommand { get; }
        public RelayCommand SaveCommand { get; }
        public RelayCommand TestDefaultWebhookCommand { get; }

        /// <summary>Chamado depois que a conexão FOI efetivamente salva.</summary>
        public event Action? OnSaved;

        /// <summary>Fecha a janela do editor.</summary>
        public event Action? RequestClose;

        /// <summary>Pede para a janela fechar como cancelamento.</summary>
        public event Action? RequestCancel;

        /// <summary>Abre o navegador do servidor (somente após o teste bem-sucedido).</summary>
        public event Action<FtpRemotePickerViewModel>? RequestBrowser;

        // ------------------------------------------------------------------
        // Etapa de teste
        // ------------------------------------------------------------------
        public FtpDiagnosticsViewModel? Diagnostics
        {
            get => _diagnostics;
            private set => SetProperty(ref _diagnostics, value);
        }

        /// <summary>
        /// Covers only connectivity-related values, joined with "|" and enums cast to int. Editing
        /// Name, DefaultRemotePath, MaxParallelConnections, PreserveModTime, SendKeepAlive or the
        /// webhook fields calls Touched but leaves TestPassed true.
        /// </summary>
        private string Signature() =>
            string.Join("|",
                Host, Port, (int)Protocol, Username, Password, (int)TransferMode,
                RequireTls12OrHigher, CertificatePinning, ExpectedCertificateThumbprint, TimeoutSeconds);

        /// <summary>
        /// All three must hold: the run finished, it succeeded, and the parameters still match
        /// those tested.
        /// </summary>
        public bool TestPassed => Diagnostics is { IsCompleted: true } d
            && d.OverallSuccess
            && _testedSignature == Signature();

        public bool HasTestResult => Diagnostics is { IsCompleted: true };

        public string TestHeading => Diagnostics is { IsCompleted: true } d
            ? (d.OverallSuccess ? "Conectividade confirmada" : "Falha na verificação da conexão")
            : (Diagnostics?.IsRunning == true ? "Testando a conexão…" : "Conexão ainda não testada");

        /// <summary>
        /// Distinguishes a run that succeeded but has since been outdated by edits from a real
        /// failure, which shows the diagnostics' own summary.
        /// </summary>
        public string TestStatusText => Diagnostics is { } d && (d.IsCompleted || d.IsRunning)
            ? (d.IsRunning ? "Executando verificações…" : (TestPassed ? "Conexão testada com sucesso" : (d.OverallSuccess ? "Parâmetros alterados após o teste — teste novamente." : d.StatusSummary)))
            : "Ainda não testada — execute o teste para validar o acesso.";

        /// <summary>Orientação curta baseada na primeira etapa que falhou.</summary>
        public string TestGuidance
        {
            get
            {
                // Empty while nothing has completed or the run succeeded. Otherwise it uses the
                // first step marked Failed.
                if (Diagnostics is not { IsCompleted: true } d || d.OverallSuccess) { return string.Empty; }
                var failed = d.Steps.FirstOrDefault(s => s.Status == FtpDiagnosticStepStatus.Failed);
                if (failed == null) { return string.Empty; }
                var name = failed.StepName;
                // Substring tests are case-sensitive and run in order, so the first match wins.
                // Dropping the first letter ("ertificado", "utenticação") matches the word whether
                // or not it is capitalised.
                return name.Contains("DNS") ? "Verifique o nome do servidor e a conexão de rede."
                    : name.Contains("TCP") ? "Confira a porta, o firewall e se o servidor está acessível."
                    : name.Contains("TLS") ? "O servidor pode não suportar TLS na versão exigida ou o protocolo escolhido está incorreto (explícito/implícito)."
                    : name.Contains("ertificado") ? "O certificado do servidor não é confiável. Corrija o certificado no servidor ou informe o thumbprint esperado (Certificate Pinning). Certificados inválidos não são aceitos silenciosamente."
                    : name.Contains("utenticação") ? "Usuário ou senha recusados pelo servidor."
                    : name.Contains("Canal") ? "Falha no canal de dados: alterne entre modo passivo e ativo, ou revise o firewall."
                    : "Revise os parâmetros da etapa anterior e execute o teste novamente.";
            }
        }

        /// <summary>
        /// The confirming label appears only after the first unverified save click. Both other
        /// cases keep the normal label.
        /// </summary>
        public string SaveButtonText => TestPassed ? "Salvar conexão" : (_unverifiedConfirmed ? "Confirmar: salvar sem validação" : "Salvar conexão");

        private async Task RunTestAsync()
        {
            // Steps 1 and 2 must be valid before testing. On failure the wizard moves to the
            // offending step with its error shown.
            if (!TryValidate(1)) { Step = 1; return; }
            if (!TryValidate(2)) { Step = 2; return; }
            ClearValidation();

            _unverifiedConfirmed = false;
            // The signature is taken before the run, so TestPassed compares against what was sent,
            // not what was typed during the run.
            _testedSignature = Signature();
            // The clone isolates the running test from later edits to _profile. A new diagnostics
            // instance replaces any previous result.
            Diagnostics = _diagnosticsViewModelFactory(_profile.Clone(), Password);
            // Forwards every diagnostics change, such as running or completed, into the wizard's
            // derived texts and step states.
            Diagnostics.PropertyChanged += (_, _) => RaiseTestState();
            RaiseTestState();
            await Diagnostics.RunDiagnosticsAsync();
            RaiseTestState();
        }

        private void RaiseTestState()
        {
            // Every value here is derived from Diagnostics or TestPassed and has no setter, so it
            // must be raised explicitly.
            foreach (var name in new[] { nameof(TestPassed), nameof(HasTestResult), nameof(TestHeading), nameof(TestStatusText), nameof(TestGuidance), nameof(SaveButtonText), nameof(StepHeading), nameof(FooterNote) })
            {
                OnPropertyChanged(name);
            }
            OpenBrowserCommand.RaiseCanExecuteChanged();
            RefreshSteps();
        }

        private void OpenBrowser()
        {
            // Repeats the CanExecute rule, since Execute can be called directly.
            if (!TestPassed || _browserFactory == null) { return; }
            RequestBrowser?.Invoke(_browserFactory(_profile.Clone(), Password));
        }

        private async Task LoadExistingPasswordAsync()
        {
            // Only a stored profile with an id and a credential identifier has a password to load.
            if (_profile.Id != Guid.Empty && !string.IsNullOrEmpty(_profile.CredentialIdentifier))
            {
                var existingPassword = await _connectionService.GetPasswordAsync(_profile.Id);
                // Writes the field instead of the property, so Touched doesn't run and the
                // password isn't marked for re-saving.
                _password = existingPassword;
                _isPasswordModified = false;
                OnPropertyChanged(nameof(Password));
            }
        }

        private async Task ExecuteSaveAsync()
        {
            // Revalida todas as etapas antes de gravar.
            for (var s = 1; s <= 2; s++)
            {
                // Steps 1 and 2 are rechecked; on failure the wizard moves to the failing step
                // with its error.
                if (!TryValidate(s))
                {
                    Step = s;
                    TryValidate(s);
                    return;
                }
            }

            // Second stage of the confirmation. Any edit in between resets the flag through
            // Touched, so the operator must confirm again.
            if (!TestPassed && !_unverifiedConfirmed)
            {
                // Salvar sem teste exige uma confirmação explícita em dois cliques.
                _unverifiedConfirmed = true;
                Step = LastStep;
                _errorField = string.Empty;
                // Uses step 3 with no field, so no field indicator lights up. The message differs
                // for a failed test versus no test.
                _validationStep = LastStep;
                ValidationMessage = Diagnostics is { IsCompleted: true } d && !d.OverallSuccess
                    ? "O teste falhou. Corrija os parâmetros ou clique novamente para salvar mesmo assim (conexão NÃO validada)."
                    : "Esta conexão ainda não foi testada. Execute o teste ou clique novamente para salvar mesmo assim (conexão NÃO validada).";
                OnPropertyChanged(nameof(SaveButtonText));
                RefreshSteps();
                return;
            }

            IsSaving = true;
            try
            {
                // Null is passed when the password was not edited, so only a changed password is
                // handed to the service.
                var newPasswordToSave = _isPasswordModified ? Password : null;
                await _connectionService.SaveAsync(_profile, newPasswordToSave);
                // Raised only after SaveAsync completes without throwing; OnSaved fires before the
                // close request.
                OnSaved?.Invoke();
                RequestClose?.Invoke();
            }
            catch (Exception ex)
            {
                // The failure is shown as a message on the current step without leaving the
                // wizard.
                _validationStep = Step;
                ValidationMessage = $"Erro ao salvar conexão FTP: {ex.Message}";
            }
            finally
            {
                // Reset on both success and failure, so the saving state never stays on.
                IsSaving = false;
            }
        }

        private async Task ExecuteTestDefaultWebhookAsync()
        {
            // Webhook testing is independent of the wizard steps and of TestPassed. It needs only
            // a URL and the notification service.
            if (string.IsNullOrWhiteSpace(DefaultWebhookUrl))
            {
                ShowMessageBox("Informe a URL do Webhook padrão antes de realizar o teste.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (_notificationService == null)
            {
                ShowMessageBox("Serviço de notificação não inicializado.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                await _notificationService.SendTestWebhookAsync(DefaultWebhookUrl, DefaultWebhookType);
                ShowMessageBox($"Notificação de teste enviada com sucesso para o canal {DefaultWebhookType}!", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ShowMessageBox($"Falha ao disparar Webhook padrão: {ex.Message}", "Erro de Disparo", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static void ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // Message boxes are shown only when a WPF Application exists; otherwise the call does
            // nothing.
            if (System.Windows.Application.Current != null)
            {
                System.Windows.MessageBox.Show(message, caption, button, icon);
            }
        }
    }
}
