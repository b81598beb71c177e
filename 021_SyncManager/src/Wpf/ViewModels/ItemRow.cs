using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Wpf.ViewModels;

/// <summary>
/// Uma linha da tabela: um caminho relativo com uma ou mais
/// operações combinadas (uma por direção).
/// </summary>
public sealed class ItemRow : INotifyPropertyChanged
{
    /// <summary>Disparado quando o estado de inclusão muda.</summary>
    internal Action<ItemRow>? IncludedChanged { get; set; }

    private bool _included;

    /// <summary>
    /// Every displayed field is computed once here and never refreshed, so a change to an operation
    /// afterwards is not reflected in the row.
    /// </summary>
    public ItemRow(IReadOnlyList<SyncOperation> ops)
    {
        Operations = ops;

        // ops must hold at least one operation, since an empty list throws here; the status
        // columns and item details all come from this first operation.
        var first = ops[0];
        var item = first.Item;
        var (glyph, text, brush) = Presentation.Status(item.Status);

        StatusGlyph = glyph;
        StatusKey = item.Status.ToString();
        // Classificar por qualquer operação para que
        // conflito/exclusão/erro sempre levem a cor.
        RowKind = ops.Any(o => o.Type == SyncOperationType.Conflict) ? "conflict"
            : item.Status == ComparisonStatus.Error ? "error"
            : ops.Any(o => o.Type is SyncOperationType.Delete or SyncOperationType.DeleteDirectory) ? "delete"
            : ops.Any(o => o.IsExecutable) ? "change"
            : "none";
        StatusText = text;
        StatusBrush = brush;
        var (actionText, actionBrush) = Presentation.Action(ops);
        ActionText = actionText;
        ActionBrush = actionBrush;
        // Reasons shared by several operations are shown once, and the item message is appended
        // only when no operation already carries it as its reason.
        Tooltip = string.Join(Environment.NewLine, ops.Select(o => o.Reason).Distinct())
            + (item.Message is not null && ops.All(o => o.Reason != item.Message)
                ? Environment.NewLine + item.Message
                : "");
        DisplayPath = item.IsDirectory ? item.RelativePath + "\\" : item.RelativePath;
        // A missing side shows an empty cell rather than a size, and folders show a marker instead
        // of bytes; a null size on an existing file shows as zero.
        SourceSizeText = !item.SourceExists ? "" : item.IsDirectory ? "‹pasta›" : Presentation.Bytes(item.SourceSize ?? 0);
        TargetSizeText = !item.TargetExists ? "" : item.IsDirectory ? "‹pasta›" : Presentation.Bytes(item.TargetSize ?? 0);
        SourceModifiedText = Presentation.Date(item.SourceModified);
        TargetModifiedText = Presentation.Date(item.TargetModified);

        // Só linhas totalmente read-only saem de fábrica sem marca.
        CanInclude = ops.Any(o => o.IsExecutable);
        // O padrão é incluir toda operação executável.
        _included = CanInclude;
    }

    public bool CanInclude { get; }

    /// <summary>Marcado (✓) = a operação desta linha será executada ao
    /// confirmar o confronto.</summary>
    public bool IsIncluded
    {
        get => _included;
        set
        {
            // Rows that cannot be included stay unticked whatever the binding sends, and an
            // unchanged value raises no notification.
            if (!CanInclude || _included == value) return;
            _included = value;
            PropertyChanged?.Invoke(this, new(nameof(IsIncluded)));
            // Fired after PropertyChanged, so a listener that recomputes totals already sees the
            // new value.
            IncludedChanged?.Invoke(this);
        }
    }

    /// <summary>Inclusão em lote (marcar/desmarcar tudo): não dispara
    /// IncludedChanged a cada linha — quem chama recalcula uma vez
    /// no fim. Retorna se o valor realmente mudou.</summary>
    internal bool SetIncludedQuietly(bool value)
    {
        // Same guard as the setter, so the return value lets the caller count only rows that
        // really changed.
        if (!CanInclude || _included == value) return false;
        _included = value;
        PropertyChanged?.Invoke(this, new(nameof(IsIncluded)));
        return true;
    }

    /// <summary>Todas as operações deste caminho.</summary>
    public IReadOnlyList<SyncOperation> Operations { get; }

    /// <summary>A operação primária — a primeira da lista.</summary>
    public SyncOperation Operation => Operations[0];

    /// <summary>Verdadeiro quando alguma das operações é um conflito.</summary>
    public bool IsConflict => Operations.Any(o => o.Type == SyncOperationType.Conflict);

    /// <summary>O item comparado da operação primária.</summary>
    public ComparisonItem Item => Operation.Item;

    // Campos derivados computados uma única vez na construção.
    public string DisplayPath { get; }
    public string StatusGlyph { get; }
    public string StatusKey { get; }
    public string RowKind { get; }
    public string StatusText { get; }
    public Brush StatusBrush { get; }
    public string ActionText { get; }
    public Brush ActionBrush { get; }
    public string Tooltip { get; }
    public string SourceSizeText { get; }
    public string TargetSizeText { get; }
    public string SourceModifiedText { get; }
    public string TargetModifiedText { get; }

    // Chaves tipadas para ordenação por coluna.
    public long SourceSizeSort => Item.SourceSize ?? -1L;
    public long TargetSizeSort => Item.TargetSize ?? -1L;
    /// <summary>
    /// A missing date sorts as DateTime.MinValue, so absent sides sort before every real timestamp.
    /// </summary>
    public DateTime SourceModifiedSort => Item.SourceModified ?? DateTime.MinValue;
    public DateTime TargetModifiedSort => Item.TargetModified ?? DateTime.MinValue;

    public event PropertyChangedEventHandler? PropertyChanged;
}

/// <summary>
/// Entrada de filtro exibida pelo painel de filtros: um padrão editável.
/// </summary>
public sealed class FilterEntry : Mvvm.ObservableObject
{
    private string _text;

    public FilterEntry(string text)
    {
        _text = text;
    }

    public string Text
    {
        get => _text;
        set => SetProperty(ref _text, value);
    }
}
