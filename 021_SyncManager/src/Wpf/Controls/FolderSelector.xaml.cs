using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SyncManager.Wpf.Controls;

// Campo de pasta: texto + "Procurar…" + zona de arrastar e soltar real.
// Qualquer arquivo vale — solta-se em qualquer lugar do card;
// o que importa é o caminho da *pasta*.
// Costura WPF pura: NUNCA lê o sistema de arquivos
// para decidir o estado visual — quem decide se o caminho é válido é a camada
// Application, por DropCommand.
public partial class FolderSelector : UserControl
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        nameof(Header), typeof(string), typeof(FolderSelector), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Registered to bind two-way by default, so a plain binding on FolderPath receives what the
    /// user types in PathBox without declaring Mode=TwoWay.
    /// </summary>
    public static readonly DependencyProperty FolderPathProperty = DependencyProperty.Register(
        nameof(FolderPath), typeof(string), typeof(FolderSelector),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty BrowseCommandProperty = DependencyProperty.Register(
        nameof(BrowseCommand), typeof(ICommand), typeof(FolderSelector), new PropertyMetadata(null));

    public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register(
        nameof(DropCommand), typeof(ICommand), typeof(FolderSelector), new PropertyMetadata(null));

    public static readonly DependencyProperty CardStyleProperty = DependencyProperty.Register(
        nameof(CardStyle), typeof(Style), typeof(FolderSelector), new PropertyMetadata(null));

    /// <summary>
    /// Black is only a fallback; the header text takes this brush, so screens are expected to pass
    /// their own accent.
    /// </summary>
    public static readonly DependencyProperty AccentBrushProperty = DependencyProperty.Register(
        nameof(AccentBrush), typeof(Brush), typeof(FolderSelector), new PropertyMetadata(Brushes.Black));

    public FolderSelector()
    {
        InitializeComponent();
    }

    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public string FolderPath
    {
        get => (string)GetValue(FolderPathProperty);
        set => SetValue(FolderPathProperty, value);
    }

    public ICommand? BrowseCommand
    {
        get => (ICommand?)GetValue(BrowseCommandProperty);
        set => SetValue(BrowseCommandProperty, value);
    }

    public ICommand? DropCommand
    {
        get => (ICommand?)GetValue(DropCommandProperty);
        set => SetValue(DropCommandProperty, value);
    }

    public Style? CardStyle
    {
        get => (Style?)GetValue(CardStyleProperty);
        set => SetValue(CardStyleProperty, value);
    }

    public Brush AccentBrush
    {
        get => (Brush)GetValue(AccentBrushProperty);
        set => SetValue(AccentBrushProperty, value);
    }

    // Estado visual da zona — expõe para consumo opcional; é derivado dos
    // argumentos do evento PreviewDragOver, nunca de leitura de disco.
    public DropState State { get; private set; } = DropState.Normal;

    private static bool HasFiles(IDataObject data) => data.GetDataPresent(DataFormats.FileDrop);

    /// <summary>
    /// Enter reuses the DragOver logic so the zone turns Valid or Invalid as soon as the pointer
    /// comes in, not only after the first move.
    /// </summary>
    private void OnDragEnter(object sender, DragEventArgs e) => OnDragOver(sender, e);

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // A disabled control rejects every drop, even one carrying files, so a read-only card
        // never looks as if it would accept something.
        bool valid = HasFiles(e.Data) && IsEnabled;
        e.Effects = valid ? DragDropEffects.Copy : DragDropEffects.None;
        SetState(valid ? DropState.Valid : DropState.Invalid);
        // Handled is set because these are Preview events on both the card and the TextBox;
        // without it the TextBox's own text drag handling would replace the Copy effect set here.
        e.Handled = true;
    }

    private void OnDragLeave(object sender, DragEventArgs e)
    {
        SetState(DropState.Normal);
        e.Handled = true;
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        // The zone goes back to Normal before the paths are processed, so it does not stay
        // highlighted when the drop carries no files.
        SetState(DropState.Normal);
        if (HasFiles(e.Data) && e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            Accept(paths);
        e.Handled = true;
    }

    // Converte o caminho solto em "o que importa": a pasta. Arquivo vira a
    // pasta que o contém; pasta fica como está; caminho inexistente vira o
    // próprio caminho, ou a pasta que o conteria se parece um arquivo.
    // Extraído de OnDrop para ser testável sem DataObject/DragEventArgs.
    // Quem decide se o caminho é válido é a camada
    // Application, por DropCommand.
    public string? Accept(System.Collections.Generic.IEnumerable<string> paths)
    {
        // Only the first non-blank path is used; dropping several items takes the first one and
        // ignores the rest. An empty or all-blank list returns null and runs no command.
        string? first = paths.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p));
        if (first is null)
            return null;

        string? folder;
        // The order matters: the folder check comes first, so a directory whose name contains a
        // dot is not mistaken for a file. For example, "C:\data\v1.2" that exists as a folder
        // stays "C:\data\v1.2".
        if (Directory.Exists(first))
            folder = first;
        else if (File.Exists(first))
            folder = Path.GetDirectoryName(first);
        else
            // Inexistente: se tem extensão, parece um arquivo — ainda assim é o
            // caminho ruim; o resto do card aponta o erro. Sem extensão, trata
            // como pasta que ainda não existe.
            folder = Path.HasExtension(first) ? Path.GetDirectoryName(first) : first;

        // GetDirectoryName returns null or empty for a root such as "C:\", so a dropped root file
        // path ends here and returns null without calling DropCommand.
        if (string.IsNullOrEmpty(folder))
            return null;

        ICommand? command = DropCommand;
        if (command is not null && command.CanExecute(folder))
            command.Execute(folder);
        // The folder is returned even when DropCommand is missing or refuses it, so a caller or
        // test can see the resolved path either way.
        return folder;
    }

    /// <summary>
    /// A click on the zone follows the same path as the "Procurar…" button, through BrowseCommand
    /// with a null parameter.
    /// </summary>
    private void OnZoneClick(object sender, MouseButtonEventArgs e)
    {
        ICommand? command = BrowseCommand;
        if (command is not null && command.CanExecute(null))
            command.Execute(null);
    }

    private void SetState(DropState state)
    {
        State = state;
        (string stroke, string? fill, string text) = state switch
        {
            DropState.Valid => ("PrimaryBrush", "PrimarySoftBrush", "Solte aqui"),
            DropState.Invalid => ("DangerBrush", "DangerSoftBrush", "Isto não pode ser solto aqui"),
            _ => ("TextSecondaryBrush", (string?)null, "Arraste uma pasta ou arquivo aqui ou clique para selecionar"),
        };
        // Resource references are used instead of fixed brushes, so a theme change repaints the
        // zone without calling SetState again.
        ZoneBorder.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, stroke);
        if (fill is null)
            ZoneBorder.Fill = Brushes.Transparent;
        else
            ZoneBorder.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, fill);
        // The icon and the text take the stroke key, not the fill, so they keep the contrast of
        // the outline in all three states.
        ZoneIcon.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, stroke);
        ZoneText.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, stroke);
        ZoneText.Text = text;
    }
}
