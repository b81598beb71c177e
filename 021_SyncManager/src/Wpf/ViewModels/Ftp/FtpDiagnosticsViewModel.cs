/*
 * Runs a step-by-step connection diagnostic for one FTP profile and shows its progress.
 * FtpDiagnosticStepResult is one bindable row; FtpDiagnosticsViewModel holds eight such rows in a
 * fixed order. RunDiagnosticsAsync consumes the asynchronous stream from IFtpDiagnosticService and
 * writes each result into the row at index Step − 1. It also appends a text line to ProtocolLogs
 * and asks the view to scroll. IsRunning gates the Start, Cancel and Close commands, and a
 * CancellationTokenSource exists only for the length of one run. The finished rows and logs can be
 * copied to the clipboard as a plain-text report.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

public class FtpDiagnosticStepResult : ObservableObject
{
    private string _stepName = string.Empty;
    public string StepName { get => _stepName; set => SetProperty(ref _stepName, value); }

    private FtpDiagnosticStepStatus _status;
    public FtpDiagnosticStepStatus Status
    {
        get => _status;
        set
        {
            // StatusText and the four Is… flags are all computed from _status, so each needs its
            // own notification when the status changes.
            if (SetProperty(ref _status, value))
            {
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(IsSuccess));
                OnPropertyChanged(nameof(IsFailed));
                OnPropertyChanged(nameof(IsRunningStep));
                OnPropertyChanged(nameof(IsWarning));
            }
        }
    }

    /// <summary>
    /// Failed, and any status not listed here, falls through to the default "Falhou" text.
    /// </summary>
    public string StatusText => _status switch
    {
        FtpDiagnosticStepStatus.Pending => "Pendente",
        FtpDiagnosticStepStatus.Running => "Executando…",
        FtpDiagnosticStepStatus.Success => "Aprovado",
        FtpDiagnosticStepStatus.Warning => "Não suportado / não verificado",
        _ => "Falhou"
    };

    public bool IsSuccess => _status == FtpDiagnosticStepStatus.Success;
    public bool IsFailed => _status == FtpDiagnosticStepStatus.Failed;
    public bool IsRunningStep => _status == FtpDiagnosticStepStatus.Running;
    public bool IsWarning => _status == FtpDiagnosticStepStatus.Warning;

    private string _message = string.Empty;
    public string Message { get => _message; set => SetProperty(ref _message, value); }

    private TimeSpan _duration;
    public TimeSpan Duration { get => _duration; set => SetProperty(ref _duration, value); }

    private string? _details;
    public string? Details { get => _details; set => SetProperty(ref _details, value); }
}

public sealed class FtpDiagnosticsViewModel : ObservableObject
{
    private readonly IFtpDiagnosticService _diagnosticService;
    private readonly FtpConnectionProfile _profile;
    /// <summary>
    /// Kept for the object's lifetime so that every Start, including reruns, passes the same
    /// password to the service.
    /// </summary>
    private readonly string _password;
    private bool _isRunning;
    private bool _isCompleted;
    private bool _overallSuccess;
    /// <summary>
    /// Non-null only while a run is in progress; it is created at the start of RunDiagnosticsAsync
    /// and disposed in its finally block.
    /// </summary>
    private CancellationTokenSource? _cts;

    public ObservableCollection<FtpDiagnosticStepResult> Steps { get; } = [];
    public ObservableCollection<FtpProtocolLogEntry> ProtocolLogs { get; } = [];

    public string ServerInfo => $"{_profile.Name} ({_profile.Host}:{_profile.Port} - {_profile.Protocol})";

    public bool IsRunning
    {
        get => _isRunning;
        set
        {
            if (SetProperty(ref _isRunning, value))
            {
                // All three commands use IsRunning in their CanExecute, so they must be re-queried
                // whenever it flips.
                StartCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
                CloseCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool IsCompleted
    {
        get => _isCompleted;
        set => SetProperty(ref _isCompleted, value);
    }

    public bool OverallSuccess
    {
        get => _overallSuccess;
        set => SetProperty(ref _overallSuccess, value);
    }

    private string _statusSummary = "Pronto para iniciar diagnóstico.";
    public string StatusSummary
    {
        get => _statusSummary;
        set => SetProperty(ref _statusSummary, value);
    }

    public RelayCommand StartCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand CopyLogsCommand { get; }
    public RelayCommand CloseCommand { get; }

    public event Action? RequestClose;
    public event Action? RequestScrollToBottom;

    public FtpDiagnosticsViewModel(
        FtpConnectionProfile profile,
        string password,
        IFtpDiagnosticService diagnosticService)
    {
        _profile = profile;
        _password = password;
        _diagnosticService = diagnosticService;

        StartCommand = new RelayCommand(async () => await RunDiagnosticsAsync(), () => !IsRunning);
        CancelCommand = new RelayCommand(CancelDiagnostics, () => IsRunning);
        CopyLogsCommand = new RelayCommand(CopyLogsToClipboard);
        CloseCommand = new RelayCommand(() => { RequestClose?.Invoke(); }, () => !IsRunning);

        // The rows are filled in at construction so the view shows a pending checklist before the
        // first run.
        InitializeSteps();
    }

    /// <summary>
    /// Row order is part of the contract: RunDiagnosticsAsync maps each result to row (int)Step −
    /// 1, so reordering or inserting rows would send results to the wrong row.
    /// </summary>
    private void InitializeSteps()
    {
        Steps.Clear();
        Steps.Add(new FtpDiagnosticStepResult { StepName = "Resolução do endereço do servidor (DNS)", Status = FtpDiagnosticStepStatus.Pending, Message = "Aguardando..." });
        Steps.Add(new FtpDiagnosticStepResult { StepName = "Conectividade TCP", Status = FtpDiagnosticStepStatus.Pending, Message = "Aguardando..." });
        Steps.Add(new FtpDiagnosticStepResult { StepName = "Negociação TLS", Status = FtpDiagnosticStepStatus.Pending, Message = "Aguardando..." });
        Steps.Add(new FtpDiagnosticStepResult { StepName = "Validação do certificado", Status = FtpDiagnosticStepStatus.Pending, Message = "Aguardando..." });
        Steps.Add(new FtpDiagnosticStepResult { StepName = "Autenticação do usuário", Status = FtpDiagnosticStepStatus.Pending, Message = "Aguardando..." });
        Steps.Add(new FtpDiagnosticStepResult { StepName = "Canal de dados (PASV/EPSV)", Status = FtpDiagnosticStepStatus.Pending, Message = "Aguardando..." });
        Steps.Add(new FtpDiagnosticStepResult { StepName = "Listagem do diretório remoto", Status = FtpDiagnosticStepStatus.Pending, Message = "Aguardando..." });
        Steps.Add(new FtpDiagnosticStepResult { StepName = "Recursos de ModTime (MFMT/MDTM)", Status = FtpDiagnosticStepStatus.Pending, Message = "Aguardando..." });
    }

    public async Task RunDiagnosticsAsync()
    {
        // Guards against a second concurrent run, for example if the method is called directly
        // while the command is disabled.
        if (IsRunning) return;

        IsRunning = true;
        IsCompleted = false;
        OverallSuccess = false;
        StatusSummary = "Executando testes de conectividade e protocolo...";
        ProtocolLogs.Clear();

        // Resets every row to Pending, so a rerun does not show the previous run's results.
        InitializeSteps();

        _cts = new CancellationTokenSource();

        try
        {
            bool hasFailure = false;
            string? failureReason = null;

            await foreach (var result in _diagnosticService.RunDiagnosticsAsync(_profile, _password, _cts.Token))
            {
                // A result whose Step value is 1 updates the first row (DNS) and a value of 8
                // updates the last row. Values outside 1–8 update no row but are still logged
                // below.
                int stepIndex = (int)result.Step - 1;
                if (stepIndex >= 0 && stepIndex < Steps.Count)
                {
                    var step = Steps[stepIndex];
                    step.Status = result.Status;
                    step.Message = string.IsNullOrWhiteSpace(result.Details) ? result.Description : result.Details;
                    step.Duration = TimeSpan.FromMilliseconds(result.ElapsedMilliseconds);
                    step.Details = result.Details;

                    if (result.Status == FtpDiagnosticStepStatus.Failed)
                    {
                        hasFailure = true;
                        // Only the first failure is kept for the summary: if both TLS and
                        // authentication fail, the summary quotes the TLS result.
                        if (failureReason == null)
                        {
                            failureReason = $"{result.Title}: {result.Details ?? result.Description}";
                        }
                    }
                }

                // Every streamed result gets a log line, whether or not it matched a row.
                ProtocolLogs.Add(new FtpProtocolLogEntry($"[{result.Step}] {result.Title} - {result.Status}: {result.Details ?? result.Description}", false));
                RequestScrollToBottom?.Invoke();
            }

            // Reached only when the stream ends normally; a stream that yields no results counts
            // as overall success.
            OverallSuccess = !hasFailure;
            StatusSummary = !hasFailure
                ? "Todos os testes de diagnóstico foram concluídos com sucesso!"
                : $"Diagnóstico concluído com falhas: {failureReason}";
        }
        catch (OperationCanceledException)
        {
            // OverallSuccess stays false from the reset at the start, and the rows keep whatever
            // state they had reached.
            StatusSummary = "Diagnóstico cancelado pelo usuário.";
        }
        catch (Exception ex)
        {
            OverallSuccess = false;
            StatusSummary = $"Erro inesperado: {ex.Message}";
            ProtocolLogs.Add(new FtpProtocolLogEntry($"Erro: {ex.Message}", false));
        }
        finally
        {
            // Clearing IsRunning re-enables Start and Close; nulling the source afterwards makes a
            // later Cancel do nothing.
            IsRunning = false;
            IsCompleted = true;
            _cts?.Dispose();
            _cts = null;
        }
    }

    private void CancelDiagnostics()
    {
        _cts?.Cancel();
    }

    private void CopyLogsToClipboard()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"--- DIAGNÓSTICO FTP: {_profile.Name} ({_profile.Host}:{_profile.Port}) ---");
        sb.AppendLine($"Data: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine();
        sb.AppendLine("ETAPAS:");
        foreach (var step in Steps)
        {
            // The F0 format rounds the duration to whole milliseconds, so 12.6 ms is written as
            // "13ms".
            sb.AppendLine($"[{step.Status}] {step.StepName}: {step.Message} ({step.Duration.TotalMilliseconds:F0}ms)");
            if (!string.IsNullOrEmpty(step.Details))
            {
                sb.AppendLine($"   Detalhes: {step.Details}");
            }
        }
        sb.AppendLine();
        sb.AppendLine("LOGS DE PROTOCOLO FTP:");
        foreach (var log in ProtocolLogs)
        {
            sb.AppendLine($"[{log.Timestamp:HH:mm:ss.fff}] [{log.Direction}] {log.Message}");
        }

        System.Windows.Clipboard.SetText(sb.ToString());
        System.Windows.MessageBox.Show("Logs e etapas de diagnóstico copiados para a área de transferência!", "Sucesso", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    }
}
