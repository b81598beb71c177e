/*
 * Supplies display values for WPF views: a history row that formats an execution record once when
 * it is built, a per-item history record, shared color brushes, Portuguese status and action
 * labels, and fixed lists of method and delete-strategy choices. HistoryRow calls the static
 * Presentation helpers for its status, size and method text.
 */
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
        // The start time is converted to local time before formatting, so the text follows the
        // machine's time zone.
        StartedText   = h.StartedAt.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        StatusText    = Presentation.StatusName(h.Status);
        // Success is green, Failed red and Cancelled gray. Every other status, such as
        // SuccessWithWarnings or ConflictsUnresolved, is orange.
        StatusBrush   = h.Status == ExecutionStatus.Success ? Presentation.Green
            : h.Status == ExecutionStatus.Failed ? Presentation.Red
            : h.Status == ExecutionStatus.Cancelled ? Presentation.Gray
            : Presentation.Orange;
        // The "hh" pattern shows only the hours part of the TimeSpan, so 1 day 2 h 3 min 4 s shows
        // as "02:03:04".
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
    /// <summary>
    /// These counts are read from History on each access, while the text properties above are fixed
    /// at construction.
    /// </summary>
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

/// <summary>Display helpers shared by the rows and pages: brushes, sizes, dates and Portuguese names.</summary>
public static class Presentation
{
    public static readonly Brush Green = Make(0x2E, 0x7D, 0x32);
    public static readonly Brush Red = Make(0xC6, 0x28, 0x28);
    public static readonly Brush Gray = Make(0x75, 0x75, 0x75);
    public static readonly Brush Orange = Make(0xEF, 0x6C, 0x00);
    public static readonly Brush Blue = Make(0x15, 0x65, 0xC0);
    public static readonly Brush Purple = Make(0x6A, 0x1B, 0x9A);
    public static readonly Brush Dark = Make(0x26, 0x32, 0x38);

    private static Brush Make(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        // A frozen brush cannot be modified and can be used from any thread, which lets these
        // static instances be shared by every row.
        brush.Freeze();
        return brush;
    }

    public static string Bytes(long bytes) => Ftp.FsNode.FormatSize(bytes);

    /// <summary>
    /// Null gives an empty string. A DateTime of Unspecified kind is treated as UTC by ToLocalTime.
    /// </summary>
    public static string Date(DateTime? value) => value?.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") ?? "";

    public static string MethodName(SyncMethod method) => SyncPlanMethodUi.FullMethodLabel(method);

    /// <summary>
    /// Any status not listed, including Failed, gives "Falhou".
    /// </summary>
    public static string StatusName(ExecutionStatus status) => status switch
    {
        ExecutionStatus.Success => "Concluído",
        ExecutionStatus.SuccessWithWarnings => "Concluído com avisos",
        ExecutionStatus.ConflictsUnresolved => "Há conflitos não resolvidos",
        ExecutionStatus.Cancelled => "Cancelado",
        _ => "Falhou",
    };

    /// <summary>
    /// Each status maps to a glyph, a label and a brush. Any status not listed shows as "–"
    /// "Ignorado" in gray.
    /// </summary>
    public static (string Glyph, string Text, Brush Brush) Status(ComparisonStatus status) => status switch
    {
        ComparisonStatus.Identical => ("=", "Igual", Green),
        ComparisonStatus.SourceOnly => ("→", "Só na origem", Blue),
        ComparisonStatus.TargetOnly => ("←", "Só no destino", Orange),
        ComparisonStatus.SourceNewer => ("▲", "Origem mais nova", Blue),
        ComparisonStatus.TargetNewer => ("▼", "Destino mais novo", Purple),
        ComparisonStatus.DifferentSize => ("≠", "Tamanho diferente", Orange),
        ComparisonStatus.DifferentContent => ("≠", "Conteúdo diferente", Orange),
        ComparisonStatus.Conflict => ("⚠", "Conflito", Red),
        ComparisonStatus.Error => ("✖", "Erro", Red),
        _ => ("–", "Ignorado", Gray),
    };

    /// <summary>What the plan does with a path: its executable operations, or the conflict/skip.</summary>
    public static (string Text, Brush Brush) Action(IReadOnlyList<SyncOperation> ops)
    {
        // Non-executable operations do not appear in the label as long as at least one executable
        // operation exists.
        var executable = ops.Where(o => o.IsExecutable).ToList();
        if (executable.Count > 0)
        {
            // Delete outranks Update, which outranks everything else. For example, a Copy plus a
            // Delete is red, and a Copy plus an Update is blue.
            var brush = executable.Any(o => o.Type is SyncOperationType.Delete or SyncOperationType.DeleteDirectory) ? Red
                : executable.Any(o => o.Type == SyncOperationType.Update) ? Blue : Green;
            // Distinct removes repeated labels, so two copies toward the target show as a single
            // "→ copiar".
            return (string.Join(" + ", executable.Select(PlanLabel).Distinct()), brush);
        }
        // With nothing executable, a Conflict gives the warning label. An empty list, or one with
        // only skips, gives "— ignorar".
        return ops.Any(o => o.Type == SyncOperationType.Conflict) ? ("⚠ conflito", Red) : ("— ignorar", Gray);
    }

    public static string PlanLabel(SyncOperation op)
    {
        // Any target other than Source is shown as the target side, with "→" and "Target".
        var arrow = op.To == FileSide.Source ? "←" : "→";
        var side = op.To == FileSide.Source ? "Source" : "Target";
        return op.Type switch
        {
            SyncOperationType.CreateDirectory => arrow + " criar pasta",
            SyncOperationType.Copy => arrow + " copiar",
            SyncOperationType.Update => arrow + " atualizar",
            SyncOperationType.Delete => "✖ excluir do " + side,
            SyncOperationType.DeleteDirectory => "✖ excluir pasta do " + side,
            SyncOperationType.Conflict => "⚠ conflito",
            _ => "— ignorar",
        };
    }
}

/// <summary>Method and delete-strategy choices of the comparison form and the profile editor; [0] is the default.</summary>
public static class MethodCatalog
{
    /// <summary>
    /// Built once, in the order of SyncMethodChoices.All, with each option carrying its method's
    /// hint text.
    /// </summary>
    public static IReadOnlyList<MethodOption> Methods { get; } = SyncMethodChoices.All
        .Select(c => new MethodOption(c.Method, c.Label, SyncPlanMethodUi.MethodHint(c.Method)))
        .ToList();

    public static IReadOnlyList<DeleteOption> DeleteOptions { get; } = new[]
    {
        new DeleteOption(DeleteStrategy.SafetyFolder, "Mover para a pasta de segurança"),
        new DeleteOption(DeleteStrategy.RecycleBin, "Enviar para a Lixeira"),
        new DeleteOption(DeleteStrategy.Permanent, "Excluir permanentemente"),
    };
}
