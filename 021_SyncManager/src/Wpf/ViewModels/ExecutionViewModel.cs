/*
 * Holds the bindable state of a run screen. Begin resets every field and starts a fresh live list.
 * Update is then called repeatedly with progress snapshots: it refreshes the counters and logs
 * each newly seen file with the time it first appeared. Finish or Fail closes the run. Finish
 * replaces the live list with a final list built from the results, reusing the times recorded
 * during Update.
 */
using System.Collections.ObjectModel;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels;

/// <summary>Tela de execução: progresso em tempo real + resultado final.</summary>
public sealed class ExecutionViewModel : ObservableObject
{
    /// <summary>
    /// Cap on live entries. Adding the 2001st entry removes the oldest one, so the list stays at
    /// 2000.
    /// </summary>
    private const int LiveLimit = 2000;

    private string _profileName = "", _title = "", _currentOperation = "", _percentText = "0%", _filesText = "",
        _bytesText = "", _speedText = "", _elapsedText = "00:00:00", _remainingText = "—",
        _resultTitle = "", _resultText = "";
    private double _percent;
    private bool _isRunning;
    private bool _isFinished;
    private System.Windows.Media.Brush _resultBrush = Presentation.Gray;
    private string _resultIcon;
    /// <summary>
    /// Path of the last file logged. Repeated snapshots for the same file add only one entry. A
    /// file that comes back after a different file is logged again.
    /// </summary>
    private string _currentSeen;
    /// <summary>
    /// Typed as object so it can hold an ObservableCollection during the run and a plain List after
    /// Finish. Update appends only while it is the ObservableCollection.
    /// </summary>
    private object _operations = new ObservableCollection<OperationEntry>();

    /// <summary>
    /// Maps each file path to the clock time it was first logged, ignoring case. Finish looks
    /// results up by RelativePath, so a time appears only when CurrentFile matched that path. A
    /// later sighting overwrites the earlier time.
    /// </summary>
    private readonly Dictionary<string, string> _seenAt = new(StringComparer.OrdinalIgnoreCase);

    public string ProfileName { get => _profileName; private set => SetProperty(ref _profileName, value); }
    public string Title { get => _title; private set => SetProperty(ref _title, value); }
    public string CurrentOperation { get => _currentOperation; private set => SetProperty(ref _currentOperation, value); }
    public double Percent { get => _percent; private set => SetProperty(ref _percent, value); }
    public string PercentText { get => _percentText; private set => SetProperty(ref _percentText, value); }
    public string FilesText { get => _filesText; private set => SetProperty(ref _filesText, value); }
    public string BytesText { get => _bytesText; private set => SetProperty(ref _bytesText, value); }
    public string SpeedText { get => _speedText; private set => SetProperty(ref _speedText, value); }
    public string ElapsedText { get => _elapsedText; private set => SetProperty(ref _elapsedText, value); }
    public string RemainingText { get => _remainingText; private set => SetProperty(ref _remainingText, value); }

    /// <summary>
    /// IsFinishedOrIdle is derived from _isRunning, so it is re-announced whenever this value
    /// changes.
    /// </summary>
    public bool IsRunning { get => _isRunning; private set { if (SetProperty(ref _isRunning, value)) OnPropertyChanged(nameof(IsFinishedOrIdle)); } }
    public bool IsFinished { get => _isFinished; private set { if (SetProperty(ref _isFinished, value)) OnPropertyChanged(nameof(IsFinishedOrIdle)); } }
    public bool IsFinishedOrIdle => !_isRunning;

    public string ResultTitle { get => _resultTitle; private set => SetProperty(ref _resultTitle, value); }
    public string ResultText { get => _resultText; private set => SetProperty(ref _resultText, value); }
    public System.Windows.Media.Brush ResultBrush { get => _resultBrush; private set => SetProperty(ref _resultBrush, value); }
    public string ResultIcon { get => _resultIcon; private set => SetProperty(ref _resultIcon, value); }

    /// <summary>Operações desta execução (vira o histórico depois).</summary>
    public object Operations { get => _operations; private set => SetProperty(ref _operations, value); }

    /// <summary>
    /// Clears the state of any earlier run, including the path-to-time map, before showing the new
    /// plan. IsRunning is switched on only after everything else is reset.
    /// </summary>
    public void Begin(string profileName, SyncPlan plan)
    {
        _seenAt.Clear();
        _currentSeen = null;
        ProfileName = string.IsNullOrWhiteSpace(profileName) ? "Perfil sem nome" : profileName;
        Title = $"{Presentation.MethodName(plan.Method)}   •   {plan.SourceRoot}  →  {plan.TargetRoot}";
        CurrentOperation = "Preparando...";
        Percent = 0; PercentText = "0%"; FilesText = $"0 / {plan.ExecutableCount:N0}";
        BytesText = "0 B / " + Presentation.Bytes(plan.TotalBytes);
        SpeedText = "—"; ElapsedText = "00:00:00"; RemainingText = "—";
        ResultTitle = ""; ResultText = ""; ResultIcon = null;
        Operations = new ObservableCollection<OperationEntry>();
        IsFinished = false;
        IsRunning = true;
    }

    /// <summary>
    /// Percent keeps one decimal for the bar, while PercentText is floored. For example, a Fraction
    /// of 0.9996 gives Percent 100.0 but text "99%", so the text reaches 100% only through Finish.
    /// </summary>
    public void Update(ExecutionProgress p)
    {
        Percent = Math.Round(p.Fraction * 100, 1);
        PercentText = $"{Math.Floor(p.Fraction * 100):0}%";
        FilesText = $"{p.CompletedOperations:N0} / {p.TotalOperations:N0}";
        BytesText = Presentation.Bytes(p.BytesProcessed) + " / " + Presentation.Bytes(p.TotalBytes);
        // Zero or negative speeds show a dash instead of "0 B/s".
        SpeedText = p.BytesPerSecond > 0 ? Presentation.Bytes((long)p.BytesPerSecond) + "/s" : "—";
        ElapsedText = p.Elapsed.ToString(@"hh\:mm\:ss");
        RemainingText = Remaining(p);

        if (!string.IsNullOrEmpty(p.CurrentFile))
        {
            CurrentOperation = p.CurrentFile;
            // Logs only when the file differs from the last one logged and the list is still the
            // live collection.
            if (p.CurrentFile != _currentSeen && Operations is ObservableCollection<OperationEntry> live)
            {
                _currentSeen = p.CurrentFile;
                var time = DateTime.Now.ToString("HH:mm:ss");
                _seenAt[p.CurrentFile] = time;
                live.Add(new OperationEntry(time, "Processando", p.CurrentFile, "Em andamento", "running", Presentation.Blue));
                // Trims from the front, so the newest entries are kept.
                if (live.Count > LiveLimit) live.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// The estimate prefers the byte rate. For example, 400 of 1000 bytes at 100 B/s gives 6 s,
    /// shown as "00:00:06". Otherwise it scales elapsed time by the operations left: 30 s for 3 of
    /// 10 gives 30*7/3 = 70 s, shown as "00:01:10". If neither applies, it shows a dash.
    /// </summary>
    public static string Remaining(ExecutionProgress p)
    {
        TimeSpan? eta = null;
        // A rate of 1 B/s or less is treated as unknown rather than producing a huge estimate.
        if (p.TotalBytes > 0 && p.BytesPerSecond > 1 && p.BytesProcessed < p.TotalBytes)
            eta = TimeSpan.FromSeconds((p.TotalBytes - p.BytesProcessed) / p.BytesPerSecond);
        else if (p.CompletedOperations > 0 && p.CompletedOperations < p.TotalOperations)
            eta = TimeSpan.FromSeconds(p.Elapsed.TotalSeconds * (p.TotalOperations - p.CompletedOperations) / p.CompletedOperations);
        return eta?.ToString(@"hh\:mm\:ss") ?? "—";
    }

    /// <summary>
    /// Builds the final list in the order of r.Results. Assigning a List ends the live appends.
    /// </summary>
    public void Finish(ExecutionResult r)
    {
        var ops = new List<OperationEntry>(r.Results.Count);
        foreach (var op in r.Results)
        {
            // Cancelled shares the "skip" kind with Skipped. Any outcome not listed is shown as an
            // error.
            var (status, kind, tone) = op.Outcome switch
            {
                OperationOutcome.Succeeded => ("Concluído", "ok", Presentation.Green),
                OperationOutcome.Skipped => ("Ignorado", "skip", Presentation.Gray),
                OperationOutcome.Warning => ("Aviso", "warning", Presentation.Orange),
                OperationOutcome.Cancelled => ("Cancelado", "skip", Presentation.Gray),
                _ => ("Erro", "error", Presentation.Red),
            };
            // The message is appended to the path only for warnings. Other outcomes show the bare
            // path.
            var detail = !string.IsNullOrEmpty(op.Message) && op.Outcome is OperationOutcome.Warning
                ? $"{op.Operation.RelativePath} — {op.Message}"
                : op.Operation.RelativePath;
            // Uses the time recorded during Update, or an empty string for operations never seen
            // as the current file.
            ops.Add(new OperationEntry(_seenAt.GetValueOrDefault(op.Operation.RelativePath, ""),
                                       Presentation.PlanLabel(op.Operation), detail, status, kind, tone));
        }
        Operations = ops;

        // Any status not listed falls back to the error icon and red brush.
        var (icon, brush) = r.Status switch
        {
            ExecutionStatus.Success => ("IconCheck", Presentation.Green),
            ExecutionStatus.SuccessWithWarnings => ("IconWarning", Presentation.Orange),
            ExecutionStatus.Cancelled => ("IconBlock", Presentation.Gray),
            _ => ("IconError", Presentation.Red),
        };
        ResultIcon = icon;
        ResultBrush = brush;
        ResultTitle = Presentation.StatusName(r.Status);
        // The "Não executados" count, the safety folder line and the message line are added only
        // when present.
        ResultText = $"Copiados {r.FilesCopied:N0}  •  Atualizados {r.FilesUpdated:N0}  •  Excluídos {r.FilesDeleted:N0}  •  Ignorados {r.FilesSkipped:N0}  •  " +
                     $"Conflitos {r.Conflicts:N0}  •  Erros {r.Errors:N0}  •  Avisos {r.Warnings:N0}" +
                     (r.NotExecuted > 0 ? $"  •  Não executados {r.NotExecuted:N0}" : "") +
                     $"\nTransferido {Presentation.Bytes(r.BytesTransferred)} em {r.Duration:hh\\:mm\\:ss}" +
                     (r.SafetyFolder != null ? "\nPasta de segurança: " + r.SafetyFolder : "") +
                     (!string.IsNullOrEmpty(r.Message) ? "\n" + r.Message : "");

        // Only a full success forces the bar to 100%. Other statuses keep the last reported
        // percentage.
        if (r.Status == ExecutionStatus.Success) { Percent = 100; PercentText = "100%"; }
        ElapsedText = r.Duration.ToString(@"hh\:mm\:ss");
        RemainingText = "—";
        CurrentOperation = Presentation.StatusName(r.Status);

        IsRunning = false;
        IsFinished = true;
    }

    /// <summary>
    /// Shows an error result without touching the operation list or the progress counters, which
    /// keep their last values.
    /// </summary>
    public void Fail(string message)
    {
        ResultIcon = "IconError";
        ResultBrush = Presentation.Red;
        ResultTitle = "Falhou / interrompido";
        ResultText = message;
        CurrentOperation = "Falhou / interrompido";
        IsRunning = false;
        IsFinished = true;
    }
}
