using System.Windows.Media;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Wpf.ViewModels;

/// <summary>History list row.</summary>
public sealed class HistoryRow
{
    public HistoryRow(ExecutionHistory h)
    {
        History = h;
        // The time is converted to local time for display.
        StartedText   = h.StartedAt.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        StatusText    = Presentation.StatusName(h.Status);
        // Any status other than Success, Failed or Cancelled is shown in orange.
        StatusBrush   = h.Status == ExecutionStatus.Success ? Presentation.Green
            : h.Status == ExecutionStatus.Failed ? Presentation.Red
            : h.Status == ExecutionStatus.Cancelled ? Presentation.Gray
            : Presentation.Orange;
        // The "hh" format wraps at 24 hours, so a run of 25 hours shows as "01:00:00".
        DurationText  = h.Duration.ToString(@"hh\:mm\:ss");
        BytesText     = Presentation.Bytes(h.BytesTransferred);
        MethodText    = Presentation.MethodName(h.Method);
    }
    public ExecutionHistory History { get; }
    public string StartedText   { get; }
    public string StatusText    { get; }
    public Brush  StatusBrush   { get; }
    public string DurationText  { get; }
    public string BytesText     { get; }
    public string MethodText    { get; }
    public string ProfileName   => History.ProfileName;
    public int    Copied        => History.FilesCopied;
    public int    Updated       => History.FilesUpdated;
    public int    Deleted       => History.FilesDeleted;
    public int    Skipped       => History.FilesSkipped;
    public int    Conflicts     => History.Conflicts;
    public int    Errors        => History.Errors;
    public int    Warnings      => History.Warnings;
}

/// <summary>History per-item row.</summary>
public sealed record HistoryItemRow(string Operation, string Path, string Outcome, string Message, string Size, Brush Brush);
