/*
 * Runs one FTP sync task over a prepared checklist and shows its progress, speed, remaining time
 * and log to the view. StartExecutionAsync looks up the connection profile and passes the items to
 * the transfer engine with two Progress reporters. It then maps the returned result, or any
 * exception, onto status text, error flags and log lines. Progress callbacks update the counters,
 * while a one-second DispatcherTimer samples TransferredBytes to work out speed and remaining
 * time. Cancellation uses a token source that exists only during a run, and a fallback history
 * entry is written whenever the engine returns no result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Application.Ftp;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

public sealed class FtpExecutionViewModel : ObservableObject
{
    private readonly FtpSyncTask _task;
    /// <summary>
    /// Passed to the engine unchanged; their count and sizes also set the totals in the
    /// constructor.
    /// </summary>
    private readonly IReadOnlyList<FtpChecklistItem> _items;
    private readonly IFtpTransferEngine _transferEngine;
    private readonly IFtpConnectionService _connectionService;
    private readonly IFtpHistoryRepository _historyRepo;

    private bool _isRunning;
    private bool _isCompleted;
    /// <summary>
    /// Has no public property; it only decides Cancelled versus Failed for the fallback history
    /// entry.
    /// </summary>
    private bool _isCancelled;
    private bool _hasErrors;

    private int _completedFilesCount;
    private int _totalFilesCount;
    private long _transferredBytes;
    private long _totalBytes;
    private double _overallProgressPercentage;

    private string _currentFileName = string.Empty;
    private double _currentFilePercentage;
    private double _transferRateBytesPerSecond;
    private TimeSpan _estimatedTimeRemaining = TimeSpan.Zero;
    private string _statusMessage = "Pronto para iniciar transferência.";

    /// <summary>
    /// Exists only during a run: it is created in StartExecutionAsync and disposed and nulled in
    /// its finally block, so cancel requests after completion do nothing.
    /// </summary>
    private CancellationTokenSource? _cts;
    private readonly System.Diagnostics.Stopwatch _stopwatch = new();
    private readonly System.Windows.Threading.DispatcherTimer _rateTimer;
    /// <summary>
    /// TransferredBytes at the previous timer tick; the difference from the current value is taken
    /// as the rate. It is reset to zero at each start.
    /// </summary>
    private long _lastBytesSample;

    public FtpSyncTask Task => _task;
    public ObservableCollection<FtpExecutionLogItem> Logs { get; } = new();

    public bool IsRunning
    {
        get => _isRunning;
        set => SetProperty(ref _isRunning, value);
    }

    public bool IsCompleted
    {
        get => _isCompleted;
        set => SetProperty(ref _isCompleted, value);
    }

    public bool HasErrors
    {
        get => _hasErrors;
        set => SetProperty(ref _hasErrors, value);
    }

    public int CompletedFilesCount
    {
        get => _completedFilesCount;
        set => SetProperty(ref _completedFilesCount, value);
    }

    public int TotalFilesCount
    {
        get => _totalFilesCount;
        set => SetProperty(ref _totalFilesCount, value);
    }

    public long TransferredBytes
    {
        get => _transferredBytes;
        set
        {
            if (SetProperty(ref _transferredBytes, value))
            {
                OnPropertyChanged(nameof(FormattedTransferredBytes));
            }
        }
    }

    public long TotalBytes
    {
        get => _totalBytes;
        set
        {
            if (SetProperty(ref _totalBytes, value))
            {
                OnPropertyChanged(nameof(FormattedTotalBytes));
            }
        }
    }

    public string FormattedTransferredBytes => FormatBytes(TransferredBytes);
    public string FormattedTotalBytes => FormatBytes(TotalBytes);

    public double OverallProgressPercentage
    {
        get => _overallProgressPercentage;
        set => SetProperty(ref _overallProgressPercentage, value);
    }

    public string CurrentFileName
    {
        get => _currentFileName;
        set => SetProperty(ref _currentFileName, value);
    }

    public double CurrentFilePercentage
    {
        get => _currentFilePercentage;
        set => SetProperty(ref _currentFilePercentage, value);
    }

    /// <summary>
    /// The rate is cut to whole bytes per second before formatting.
    /// </summary>
    public string TransferSpeedFormatted => $"{FormatBytes((long)_transferRateBytesPerSecond)}/s";

    public string EtaFormatted
    {
        get
        {
            // Shows the placeholder before the first tick, after a tick with no new bytes, or when
            // nothing remains.
            if (_estimatedTimeRemaining <= TimeSpan.Zero || _transferRateBytesPerSecond <= 0)
            {
                return "--:--";
            }
            // Example: 90 seconds remaining shows 01:30; from one hour up, the hours field is
            // added.
            if (_estimatedTimeRemaining.TotalHours >= 1)
            {
                return _estimatedTimeRemaining.ToString(@"hh\:mm\:ss");
            }
            return _estimatedTimeRemaining.ToString(@"mm\:ss");
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public RelayCommand StartTransferCommand { get; }
    public RelayCommand CancelTransferCommand { get; }
    public RelayCommand CloseCommand { get; }

    public event Action? RequestClose;
    public event Action? RequestScrollToBottom;

    public FtpExecutionViewModel(
        FtpSyncTask task,
        IReadOnlyList<FtpChecklistItem> items,
        IFtpTransferEngine transferEngine,
        IFtpConnectionService connectionService,
        IFtpHistoryRepository historyRepo)
    {
        _task = task;
        _items = items;
        _transferEngine = transferEngine;
        _connectionService = connectionService;
        _historyRepo = historyRepo;

        TotalFilesCount = items.Count;
        // Only items that move data add bytes; items with other planned actions still count in
        // TotalFilesCount but add nothing to TotalBytes.
        TotalBytes = items
            .Where(i => i.ProposedAction is FtpPlannedAction.UploadNew or FtpPlannedAction.UpdateExisting or FtpPlannedAction.DownloadNew or FtpPlannedAction.UpdateLocal)
            .Sum(i => i.FileSizeBytes);

        // Start is disabled while running and after any completion; StartTransferAsync calls the
        // method directly and has no IsCompleted check.
        StartTransferCommand = new RelayCommand(async () => await StartExecutionAsync(), () => !IsRunning && !IsCompleted);
        CancelTransferCommand = new RelayCommand(CancelExecution, () => IsRunning);
        CloseCommand = new RelayCommand(() => RequestClose?.Invoke(), () => !IsRunning);

        _rateTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        // DispatcherTimer raises Tick on its dispatcher thread, so UpdateSpeedAndEta can set bound
        // properties directly.
        _rateTimer.Tick += (_, _) => UpdateSpeedAndEta();
    }

    /// <summary>
    /// Uses binary units with fixed decimals: 1536 bytes gives 1536 / 1024.0 = 1.5, shown with one
    /// decimal as KB; from 1 GiB up the value is always shown in GB.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
        if (bytes < 1024 * 1024 * 1024) return $"{bytes / 1048576.0:F2} MB";
        return $"{bytes / 1073741824.0:F2} GB";
    }

    /// <summary>
    /// The timer calls this once per second, so the byte difference since the last tick is used
    /// directly as bytes per second. Example: 3 MB at this tick, 2 MB at the last and 9 MB in total
    /// give a rate of 1 MB/s with 6 MB left, which is 6 s. The estimate is capped at 86400 s.
    /// </summary>
    private void UpdateSpeedAndEta()
    {
        // Skips any tick that arrives after the run has ended.
        if (!IsRunning) return;

        var currentBytes = TransferredBytes;
        var deltaBytes = currentBytes - _lastBytesSample;
        _lastBytesSample = currentBytes;

        _transferRateBytesPerSecond = deltaBytes;
        OnPropertyChanged(nameof(TransferSpeedFormatted));

        var remainingBytes = TotalBytes - currentBytes;
        if (_transferRateBytesPerSecond > 0 && remainingBytes > 0)
        {
            double secondsLeft = remainingBytes / _transferRateBytesPerSecond;
            _estimatedTimeRemaining = TimeSpan.FromSeconds(Math.Min(secondsLeft, 86400));
        }
        else
        {
            _estimatedTimeRemaining = TimeSpan.Zero;
        }
        OnPropertyChanged(nameof(EtaFormatted));
    }

    public Task StartTransferAsync() => StartExecutionAsync();

    public async Task StartExecutionAsync()
    {
        // Blocks re-entry; a second call while running returns at once without touching any state.
        if (IsRunning) return;

        IsRunning = true;
        IsCompleted = false;
        _isCancelled = false;
        HasErrors = false;
        CompletedFilesCount = 0;
        TransferredBytes = 0;
        // All counters are reset before the timers start, so the first speed sample is measured
        // from zero.
        _lastBytesSample = 0;
        Logs.Clear();
        _cts = new CancellationTokenSource();
        _stopwatch.Restart();
        _rateTimer.Start();

        AddLog("Iniciando execução da tarefa de sincronização...", "INFO");

        // Progress<T> captures the current synchronization context, so when the run starts on the
        // UI thread these callbacks run there.
        var progress = new Progress<FtpTransferProgressInfo>(p =>
        {
            CurrentFileName = p.CurrentFileRelativePath;
            CurrentFilePercentage = p.CurrentFileProgressPercentage;
            // The completed count is estimated from the share of bytes, not counted per file.
            // Example: 10 files with 500 of 2000 reported bytes gives 500 * 10 / 2000 = 2. The
            // product is computed as long, and a zero total gives 0.
            CompletedFilesCount = p.TotalBytes > 0 ? (int)(p.TransferredBytes * TotalFilesCount / p.TotalBytes) : 0;
            TransferredBytes = p.TransferredBytes;
            OverallProgressPercentage = p.ProgressPercentage;

            if (!string.IsNullOrWhiteSpace(p.CurrentOperationDescription))
            {
                StatusMessage = p.CurrentOperationDescription!;
            }
        });

        var protocolProgress = new Progress<FtpProtocolLogEntry>(entry =>
        {
            AddLog($"[{entry.Direction}] {entry.Message}", entry.IsCommand ? "CMD" : "INFO");
        });

        int successfulCount = 0;
        int failedCount = 0;
        // Stays null unless the engine returns. The finally block uses it to decide whether to
        // write a fallback history entry.
        FtpExecutionHistoryEntry? executionResult = null;
        FtpConnectionProfile? profile = null;

        try
        {
            // Fetch profile with password
            profile = await _connectionService.GetByIdAsync(_task.ConnectionProfileId);
            // Nothing has been transferred yet; the finally below still stops the rate timer and
            // writes a failed history entry.
            if (profile == null)
            {
                AddLog("Perfil de conexão FTP não encontrado.", "ERROR");
                HasErrors = true;
                return;
            }

            var password = await _connectionService.GetPasswordAsync(profile.Id);

            executionResult = await _transferEngine.ExecuteTransferAsync(
                _task, profile, _items, progress, protocolProgress, _cts.Token);

            successfulCount = executionResult.ProcessedFiles;
            failedCount = executionResult.FailedFiles;
            // The run counts as having errors if any file failed, even when the engine status is
            // not Failed.
            HasErrors = failedCount > 0 || executionResult.Status == FtpExecutionStatus.Failed;

            // Any status other than Success, including partial outcomes, takes the warning branch.
            if (executionResult.Status == FtpExecutionStatus.Success)
            {
                StatusMessage = "Transferência concluída com sucesso!";
                AddLog("Todos os itens foram processados com sucesso.", "SUCCESS");
            }
            else
            {
                StatusMessage = $"Concluído com avisos/erros. Falhas: {failedCount}";
                AddLog($"Aviso: {failedCount} arquivo(s) apresentaram erro.", "WARN");
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation does not set HasErrors; it only marks the fallback history entry as
            // Cancelled.
            _isCancelled = true;
            StatusMessage = "Transferência cancelada pelo usuário.";
            AddLog("Execução interrompida a pedido do usuário.", "WARN");
        }
        catch (Exception ex)
        {
            HasErrors = true;
            StatusMessage = $"Erro fatal durante transferência: {ex.Message}";
            AddLog($"ERRO FATAL: {ex.Message}", "ERROR");
        }
        finally
        {
            // Stopping the stopwatch first fixes Elapsed for both ExecutedAt and Duration below.
            _stopwatch.Stop();
            _rateTimer.Stop();
            IsRunning = false;
            // Set on every exit path, including the early return for a missing profile, which
            // leaves StartTransferCommand disabled.
            IsCompleted = true;

            // When the engine returned a result, no history is written here. After a missing
            // profile, cancellation or exception, a fallback entry is saved. Its processed and
            // failed counts are then always 0, because those counters are set only from a returned
            // result.
            if (executionResult == null)
            {
                // The start time is rebuilt as the current UTC time minus the elapsed run time.
                var fallbackResult = new FtpExecutionHistoryEntry
                {
                    TaskId = _task.Id,
                    TaskName = _task.Name,
                    ConnectionName = profile?.Name ?? string.Empty,
                    ExecutedAt = DateTime.UtcNow - _stopwatch.Elapsed,
                    Duration = _stopwatch.Elapsed,
                    TotalFiles = TotalFilesCount,
                    ProcessedFiles = successfulCount,
                    FailedFiles = failedCount,
                    TotalBytesTransferred = TransferredBytes,
                    Status = _isCancelled ? FtpExecutionStatus.Cancelled : FtpExecutionStatus.Failed
                };

                // A failed history save is only logged, so the token source below is still
                // disposed.
                try
                {
                    await _historyRepo.AddAsync(fallbackResult);
                    AddLog("Registro de histórico salvo com sucesso.", "INFO");
                }
                catch (Exception ex)
                {
                    AddLog($"Falha ao salvar histórico: {ex.Message}", "WARN");
                }
            }

            _cts?.Dispose();
            _cts = null;
        }
    }

    private void CancelExecution()
    {
        // Repeated requests are ignored once cancellation has been requested, so the warning is
        // logged once per run.
        if (IsRunning && _cts != null && !_cts.IsCancellationRequested)
        {
            AddLog("Solicitando cancelamento da transferência...", "WARN");
            _cts.Cancel();
        }
    }

    /// <summary>
    /// Each entry raises RequestScrollToBottom after it is added.
    /// </summary>
    private void AddLog(string message, string severity)
    {
        Logs.Add(new FtpExecutionLogItem
        {
            Message = message,
            Severity = severity
        });
        RequestScrollToBottom?.Invoke();
    }
}
