namespace SyncManager.Wpf.ViewModels;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

/// <summary>
/// Nó da árvore de comparação entre as duas pastas (padrão do explorador de arquivos).
/// Pastas servem como pais; arquivos são folhas. Suporta expansão/recolha e seleção em cascata
/// (igual ao checkbox em cascata do Explorer).
/// </summary>
public sealed class ComparisonTreeNode : INotifyPropertyChanged
{
    private bool _isSelected;
    private bool _sourceExists;
    private bool _targetExists;
    private bool _isExpanded = true;
    private bool _isVisible = true;
    private bool? _isChecked = true;

    public List<ComparisonTreeNode> Children { get; } = new();
    public ComparisonTreeNode(
        string relativePath,
        string name,
        int depth,
        bool isDirectory,
        ComparisonItem? item = null,
        IReadOnlyList<SyncOperation>? operations = null,
        ComparisonTreeNode? parent = null)
    {
        RelativePath = relativePath;
        Name = name;
        Depth = depth;
        IsDirectory = isDirectory;
        Item = item;
        Operations = operations ?? Array.Empty<SyncOperation>();
        Parent = parent;
        ToggleExpandCommand = new SyncManager.Wpf.Mvvm.RelayCommand(ToggleExpand);

        if (item is not null)
        {
            _sourceExists = item.SourceExists;
            _targetExists = item.TargetExists;
            var (statusGlyph, statusText, statusBrush) = Presentation.Status(item.Status);
            StatusGlyph = statusGlyph;
            StatusKey = item.Status.ToString();
            StatusText = statusText;
            StatusBrush = statusBrush;
            if (Operations.Count > 0)
            {
                var (actionText, actionBrush) = Presentation.Action(Operations);
                ActionText = actionText;
                ActionBrush = actionBrush;
                // A file can be included only if some operation is executable; with no operations
                // it is shown as ignored and is never includable.
                CanInclude = Operations.Any(o => o.IsExecutable);
            }
            else
            {
                ActionText = "— ignorar";
                ActionBrush = Presentation.Gray;
                CanInclude = false;
            }
            // Folders never show a size, even when present; a missing size on an existing file is
            // shown as zero bytes.
            SourceSizeText = !item.SourceExists ? "—" : isDirectory ? "—" : Presentation.Bytes(item.SourceSize ?? 0);
            TargetSizeText = !item.TargetExists ? "—" : isDirectory ? "—" : Presentation.Bytes(item.TargetSize ?? 0);
            SourceModifiedText = !item.SourceExists ? "—" : Presentation.Date(item.SourceModified);
            TargetModifiedText = !item.TargetExists ? "—" : Presentation.Date(item.TargetModified);
            IsConflict = Operations.Any(o => o.Type == SyncOperationType.Conflict);
            // Row kind follows the same precedence as the status symbol: conflict, then error,
            // then delete, then any executable change.
            RowKind = IsConflict ? "conflict"
                : item.Status == ComparisonStatus.Error ? "error"
                : Operations.Any(o => o.Type is SyncOperationType.Delete or SyncOperationType.DeleteDirectory) ? "delete"
                : Operations.Any(o => o.IsExecutable) ? "change"
                : "none";
            StatusSymbol = ComputeStatusSymbol(item.Status, Operations);
            // Files start checked only when at least one operation is executable; folders keep the
            // true default from the field.
            _isChecked = CanInclude;
        }
        else
        {
            // Folder rows without a comparison item are treated as present on both sides and are
            // always includable, so the cascade can pass through them.
            _sourceExists = true;
            _targetExists = true;
            StatusGlyph = "=";
            StatusKey = nameof(ComparisonStatus.Identical);
            StatusText = "Pasta";
            StatusBrush = Presentation.Gray;
            ActionText = "";
            ActionBrush = Presentation.Gray;
            StatusSymbol = "=";
            CanInclude = true;
            RowKind = "none";
            SourceSizeText = "—";
            TargetSizeText = "—";
            SourceModifiedText = "—";
            TargetModifiedText = "—";
        }
    }
    /// <summary>
    /// The order of checks sets precedence: a conflict operation wins over an error status, which
    /// wins over deletes, then copy direction, and only then the plain status. A copy or
    /// CreateDirectory whose To is not the source shows "→"; one copying to the source shows "←".
    /// </summary>
    private static string ComputeStatusSymbol(ComparisonStatus status, IReadOnlyList<SyncOperation> ops)
        => ops.Any(o => o.Type == SyncOperationType.Conflict) ? "⚠" :
           status == ComparisonStatus.Error ? "✖" :
           ops.Any(o => o.Type is SyncOperationType.Delete or SyncOperationType.DeleteDirectory) ? "✖" :
           ops.FirstOrDefault(o => o.Type is SyncOperationType.Copy or SyncOperationType.CreateDirectory) is { } copy
               ? (copy.To != FileSide.Source ? "→" : "←") :
           status switch
           {
               ComparisonStatus.Identical => "=",
               ComparisonStatus.SourceOnly => "→",
               ComparisonStatus.TargetOnly => "←",
               ComparisonStatus.SourceNewer => "→",
               ComparisonStatus.TargetNewer => "←",
               ComparisonStatus.DifferentSize or ComparisonStatus.DifferentContent => "≠",
               ComparisonStatus.Conflict => "⚠",
               ComparisonStatus.Error => "✖",
               _ => "="
           };
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Caminho relativo (sempre com barras) — chave estável em todas as plataformas.</summary>
    public string RelativePath { get; }

    /// <summary>Nome comum entre pastas (exibido na coluna do Nome da Origem).</summary>
    public string Name { get; }

    /// <summary>Profundidade na árvore (raiz = 0). Controla o recuo da indentação.</summary>
    public int Depth { get; }

    /// <summary>Recuo horizontal (18 px por nível) usado pela coluna do Nome da Origem.</summary>
    public double Indent => Depth * 18.0;

    /// <summary>Margem da indentação (aplicada no Chip da coluna de Origem). WPF.</summary>
    public Thickness IndentMargin => new(Depth * 18.0, 0, 0, 0);

    /// <summary>True para pasta, false para arquivo.</summary>
    public bool IsDirectory { get; }

    /// <summary>Pastas em negrito, arquivos em normal (estilo Explorer).</summary>
    public FontWeight FontWeight => IsDirectory ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal;
    public ComparisonItem? Item { get; }
    public IReadOnlyList<SyncOperation> Operations { get; }

    /// <summary>Pai real na árvore (usado na cascata de seleção).</summary>
    public ComparisonTreeNode? Parent { get; }

    // ---- Colunas de SOURCE e TARGET ----
    public bool SourceExists
    {
        get => _sourceExists;
        // Also raises a change for the name column, which depends on this flag.
        internal set
        {
            _sourceExists = value;
            OnPropertyChanged(nameof(SourceExists));
            OnPropertyChanged(nameof(SourceNameDisplay));
        }
    }
    public bool TargetExists
    {
        get => _targetExists;
        internal set
        {
            _targetExists = value;
            OnPropertyChanged(nameof(TargetExists));
            OnPropertyChanged(nameof(TargetNameDisplay));
        }
    }

    /// <summary>Nome do arquivo/pasta na coluna SOURCE; "—" quando não existe na origem.</summary>
    public string SourceNameDisplay => SourceExists ? Name : "—";

    /// <summary>Nome do arquivo/pasta na coluna TARGET; "—" quando não existe no destino.</summary>
    public string TargetNameDisplay => TargetExists ? Name : "—";

    /// <summary>True quando alguma operação do item é um conflito.</summary>
    public bool IsConflict { get; }

    /// <summary>Tipo da linha para o espelho do grid (conflict / error / delete / change / none).</summary>
    public string RowKind { get; }

    /// <summary>Glifo do badge de Status na coluna SOURCE.</summary>
    public string StatusGlyph { get; }

    /// <summary>Chave técnica do status (Identical, SourceNewer, etc.).</summary>
    public string StatusKey { get; }

    /// <summary>Texto do badge de Status na coluna SOURCE.</summary>
    public string StatusText { get; }
    public Brush StatusBrush { get; }

    /// <summary>Símbolo exibido no meio (→ ← ≠ = ⚠ ✖).</summary>
    public string StatusSymbol { get; internal set; }

    /// <summary>Texto do badge de Ação na coluna TARGET (ex.: "→ Origem → Destino").</summary>
    public string ActionText { get; }
    public Brush ActionBrush { get; }
    public string SourceSizeText { get; }
    public string TargetSizeText { get; }
    public string SourceModifiedText { get; }
    public string TargetModifiedText { get; }

    /// <summary>True quando o item tem operações executáveis (pastas sempre podem ser incluídas).</summary>
    public bool CanInclude { get; }

    // =====================================================
    // ÁRVORE (estilo Explorer): expander + checkbox em cascata
    // =====================================================
    public bool HasChildren => Children.Count > 0;
    public RelayCommand ToggleExpandCommand { get; }
    private void ToggleExpand()
    {
        if (IsDirectory)
            IsExpanded = !IsExpanded;
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // Returning early on an equal value keeps ExpandedChanged from firing when nothing
            // changed.
            if (_isExpanded == value)
                return;
            _isExpanded = value;
            OnPropertyChanged(nameof(IsExpanded));
            OnPropertyChanged(nameof(ExpandIconGlyph));
            // Raised after the glyph notification so listeners see the new expanded state.
            ExpandedChanged?.Invoke(this);
        }
    }

    /// <summary>Seta ▶ (recolhida) ou ▼ (expandida); vazia em arquivos.</summary>
    public string ExpandIconGlyph => IsDirectory ? (IsExpanded ? "▼" : "▶") : "";

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (_isVisible == value)
                return;
            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value)
                return;
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    /// <summary>
    /// Checkbox em cascata (true = tudo incluído, false = nada, null = parcial).
    /// Alterar em uma pasta propaga para TODOS os filhos; o pai é recalculado a partir dos filhos.
    /// </summary>
    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            if (_isChecked == value)
                return;
            _isChecked = value;
            OnPropertyChanged(nameof(IsChecked));

            // A null value (partial) is never pushed down, so setting a folder to partial leaves
            // its children as they are.
            if (IsDirectory && value.HasValue)
                SetChildrenChecked(this, value.Value);

            // The parent is recalculated after the children are updated, so it sees their new
            // states.
            Parent?.UpdateCheckFromChildren();
            CheckChanged?.Invoke(this);
        }
    }

    /// <summary>
    /// Skips the equality check and the cascade; callers must recalculate parents themselves, for
    /// example through UpdateCheckFromChildrenDirect.
    /// </summary>
    internal void SetCheckedQuietly(bool? value)
    {
        _isChecked = value;
        OnPropertyChanged(nameof(IsChecked));
    }
    internal void UpdateCheckFromChildrenDirect() => UpdateCheckFromChildren();
    /// <summary>
    /// Recomputes this folder from its includable children and folders only; children that cannot
    /// be included are ignored, so a folder of only ignored files keeps its current state. Example:
    /// three relevant children checked, checked, unchecked give null (partial). The walk stops as
    /// soon as a level's state is unchanged, so ancestors are not recalculated needlessly.
    /// </summary>
    private void UpdateCheckFromChildren()
    {
        if (!IsDirectory || Children.Count == 0)
            return;
        var relevant = Children.Where(c => c.CanInclude || c.IsDirectory).ToList();
        if (relevant.Count == 0)
            return;
        bool allChecked = relevant.All(c => c.IsChecked == true);
        bool noneChecked = relevant.All(c => c.IsChecked == false);
        bool? state = allChecked ? true : noneChecked ? false : null;
        if (_isChecked == state)
            return;
        _isChecked = state;
        OnPropertyChanged(nameof(IsChecked));
        Parent?.UpdateCheckFromChildren();
    }

    /// <summary>
    /// Writes through SetCheckedQuietly so descendants neither trigger parent recalculation nor
    /// raise CheckChanged; only the node the user changed notifies once. Children that cannot be
    /// included are skipped and keep their state.
    /// </summary>
    private static void SetChildrenChecked(ComparisonTreeNode node, bool isChecked)
    {
        foreach (var c in node.Children)
        {
            if (c.CanInclude || c.IsDirectory)
            {
                c.SetCheckedQuietly(isChecked);
                if (c.IsDirectory)
                    SetChildrenChecked(c, isChecked);
            }
        }
    }

    // Comunicação da árvore (estado que o grid não acompanha diretamente)
    internal Action<ComparisonTreeNode>? ExpandedChanged { get; set; }
    internal Action<ComparisonTreeNode>? CheckChanged { get; set; }

    private void OnPropertyChanged(string prop)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
}
