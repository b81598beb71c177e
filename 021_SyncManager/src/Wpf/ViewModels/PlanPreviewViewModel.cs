/*
 * Builds display rows once from the plan's operations and wraps them in a ListCollectionView whose
 * filter reads the current search text and the executable-only flag. Changing either property
 * refreshes the view and recounts VisibleCount. ToCsv enumerates the same view, so the export
 * always matches what is visible. Summary is a fixed string computed from the plan's counts at
 * construction.
 */
using System.ComponentModel;
using System.Text;
using System.Windows.Data;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels;

/// <summary>One plan line as shown on the plan screen.</summary>
public sealed record PlanRow(string Action, string Path, string Size, string Reason, bool IsExecutable);

/// <summary>
/// The plan screen (Visualizar plano): every operation of the effective plan, filtered by text
/// and by "only what will run"; <see cref="ToCsv"/> exports the visible lines.
/// </summary>
public sealed class PlanPreviewViewModel : ObservableObject
{
    private string _search = "";
    /// <summary>
    /// This starts as true, so at first only executable rows are visible.
    /// </summary>
    private bool _onlyExecutable = true;
    private int _visibleCount;

    public PlanPreviewViewModel(SyncPlan plan)
    {
        Plan = plan;
        Rows = plan.Operations
            .Select(o => new PlanRow(Presentation.PlanLabel(o), o.RelativePath,
                o.Bytes > 0 ? Presentation.Bytes(o.Bytes) : "", o.Reason, o.IsExecutable))
            .ToList();
        // The filter reads the fields each time it runs, so Refresh re-applies it with their
        // current values.
        RowsView = new ListCollectionView(Rows) { Filter = o => Matches((PlanRow)o) };
        // The initial count goes through the view, so it already reflects the executable-only
        // default.
        _visibleCount = RowsView.Cast<object>().Count();
        Summary = $"{Presentation.MethodName(plan.Method)}  •  Copiar {plan.CopyCount:N0}  •  Atualizar {plan.UpdateCount:N0}  •  " +
                  $"Excluir {plan.DeleteCount:N0}  •  Criar pastas {plan.CreateDirectoryCount:N0}  •  Ignorar {plan.SkipCount:N0}  •  " +
                  $"Conflitos {plan.ConflictCount:N0}  •  {Presentation.Bytes(plan.TotalBytes)}";
    }

    public SyncPlan Plan { get; }
    public List<PlanRow> Rows { get; }
    public ICollectionView RowsView { get; }
    public string Summary { get; }
    public IReadOnlyList<string> Warnings => Plan.Warnings;

    public string Search
    {
        get => _search;
        set { if (SetProperty(ref _search, value)) Refresh(); }
    }

    public bool OnlyExecutable
    {
        get => _onlyExecutable;
        set { if (SetProperty(ref _onlyExecutable, value)) Refresh(); }
    }

    public int VisibleCount
    {
        get => _visibleCount;
        private set => SetProperty(ref _visibleCount, value);
    }

    /// <summary>
    /// An empty search matches every row; a search of only spaces is not trimmed. With "docs" and
    /// OnlyExecutable true, only executable rows whose path or action contains "DOCS" in any casing
    /// remain.
    /// </summary>
    private bool Matches(PlanRow r) =>
        (!_onlyExecutable || r.IsExecutable) &&
        (_search.Length == 0 || r.Path.Contains(_search, StringComparison.OrdinalIgnoreCase) || r.Action.Contains(_search, StringComparison.OrdinalIgnoreCase));

    private void Refresh()
    {
        RowsView.Refresh();
        VisibleCount = RowsView.Cast<object>().Count();
    }

    /// <summary>The visible lines as CSV (";" separated, quoted), in the grid order.</summary>
    public string ToCsv()
    {
        // Embedded quotes are doubled, so a"b is written as "a""b".
        static string Q(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";
        // The header names four columns and omits IsExecutable; lines end with CRLF.
        var sb = new StringBuilder("Ação;Caminho;Tamanho;Motivo\r\n");
        foreach (PlanRow r in RowsView)
            sb.Append(Q(r.Action)).Append(';').Append(Q(r.Path)).Append(';').Append(Q(r.Size)).Append(';').Append(Q(r.Reason)).Append("\r\n");
        return sb.ToString();
    }
}
