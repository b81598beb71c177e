/*
 * Shows a value-and-label card whose behaviour depends on Command. Setting Command makes the card
 * focusable, gives it a hand cursor and adds a click hint to Hint. A left click, Enter or Space
 * then runs the command with CommandParameter. Changes to Label and to Command both recompute
 * Hint. IconKey attaches the icon geometry as a dynamic resource, so a theme swap re-resolves it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SyncManager.Wpf.Controls;

// Card de totais usado na Etapa 5 (Alterações planejadas).
// Apresentação pura, sem dependência de
// tema concreto. Quando recebe um Command (por exemplo, abrir o filtro
// correspondente) vira botão acessível por
// teclado; sem Command segue só informativo.
public partial class SummaryCard : UserControl
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(string), typeof(SummaryCard), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Label starts empty, and the callback runs only on a change, so Hint stays empty until Label
    /// or Command is first set.
    /// </summary>
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label), typeof(string), typeof(SummaryCard), new PropertyMetadata(string.Empty,
        (d, _) => ((SummaryCard)d).UpdateHint()));

    // O hint deriva integralmente de Command + Label — nunca vem de
    // binding externo, para não ser sobrescrito pela tela que usa o card.
    public static readonly DependencyProperty HintProperty = DependencyProperty.Register(
        nameof(Hint), typeof(string), typeof(SummaryCard), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty AccentProperty = DependencyProperty.Register(
        nameof(Accent), typeof(Brush), typeof(SummaryCard),
        new PropertyMetadata(Brushes.Black));

    /// <summary>
    /// The change callback, rather than a template binding, pushes the key into IconPath, so null
    /// and empty keys can collapse the icon.
    /// </summary>
    public static readonly DependencyProperty IconKeyProperty = DependencyProperty.Register(
        nameof(IconKey), typeof(string), typeof(SummaryCard), new PropertyMetadata(null,
            (d, e) => ((SummaryCard)d).ApplyIcon((string?)e.NewValue)));

    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
        nameof(Command), typeof(ICommand), typeof(SummaryCard), new PropertyMetadata(null,
            (d, _) => ((SummaryCard)d).OnCommandChanged()));

    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
        nameof(CommandParameter), typeof(object), typeof(SummaryCard), new PropertyMetadata(null));

    public SummaryCard()
    {
        InitializeComponent();
        // Marks the click handled only when the command actually ran, so a missing or disabled
        // command lets the event keep bubbling to parent elements.
        MouseLeftButtonUp += (_, e) =>
        {
            if (Run())
                e.Handled = true;
        };
        KeyDown += (_, e) =>
        {
            // Run is reached only for Enter or Space; other keys pass untouched. Keys arrive only
            // while the card has focus, which OnCommandChanged grants only when a Command exists.
            if (e.Key is Key.Enter or Key.Space && Run())
                e.Handled = true;
        };
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public string Hint
    {
        get => (string)GetValue(HintProperty);
        private set => SetValue(HintProperty, value);
    }

    private void UpdateHint()
    {
        // Example: Label "Novos" with a Command gives "Novos — clique para selecionar esses
        // itens"; without a Command the hint is just "Novos".
        Hint = Command is null
            ? Label
            : $"{Label} — clique para selecionar esses itens";
    }

    private void OnCommandChanged()
    {
        bool actionable = Command is not null;
        // A null Cursor falls back to the inherited cursor, and clearing Focusable keeps the
        // informative card out of keyboard tab order.
        Cursor = actionable ? Cursors.Hand : null;
        Focusable = actionable;
        UpdateHint();
    }

    private bool Run()
    {
        ICommand? command = Command;
        // CanExecute gets the same CommandParameter later passed to Execute, so the parameter
        // decides both availability and the action.
        if (command is null || !command.CanExecute(CommandParameter))
            return false;
        command.Execute(CommandParameter);
        return true;
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public Brush Accent
    {
        get => (Brush)GetValue(AccentProperty);
        set => SetValue(AccentProperty, value);
    }

    public string? IconKey
    {
        get => (string?)GetValue(IconKeyProperty);
        set => SetValue(IconKeyProperty, value);
    }

    private void ApplyIcon(string? key)
    {
        // A null or empty key hides the icon instead of leaving the previous geometry visible.
        if (string.IsNullOrEmpty(key))
        {
            IconPath.Visibility = Visibility.Collapsed;
            return;
        }
        IconPath.Visibility = Visibility.Visible;
        // The dynamic reference lets a theme change re-resolve the geometry without IconKey being
        // set again.
        IconPath.SetResourceReference(Path.DataProperty, key);
    }
}
