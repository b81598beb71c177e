using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SyncManager.Wpf.Controls;

// Ícone vetorial via attached property — Path puro, sem bitmaps.
// Key aponta para um recurso Geometry por referência dinâmica: a troca de tema
// re-resolve o Data do Path sozinha, sem re-setar esta propriedade.
public static class Icon
{
    public static readonly DependencyProperty DataProperty = DependencyProperty.RegisterAttached(
        "Data", typeof(Geometry), typeof(Icon), new PropertyMetadata(null));

    /// <summary>
    /// Default size is 18 device-independent units when nothing else is set.
    /// </summary>
    public static readonly DependencyProperty SizeProperty = DependencyProperty.RegisterAttached(
        "Size", typeof(double), typeof(Icon), new PropertyMetadata(18d));

    // Carrega o Data geometry do tema ativo. KeyProperty é a via dinâmica:
    // a troca de tema não re-seta Data diretamente — só re-resolve a chave.
    public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
        "Key", typeof(string), typeof(Icon),
        new PropertyMetadata(null, OnKeyChanged));

    /// <summary>
    /// Only a Path reacts; on any other element the key is stored but nothing happens.
    /// </summary>
    private static void OnKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Path path)
            return;
        // A null or empty key collapses the Path, so no blank space is left where an icon would
        // be.
        if (e.NewValue is not string key || key.Length == 0)
        {
            path.Visibility = Visibility.Collapsed;
            return;
        }
        path.Visibility = Visibility.Visible;
        // SetResourceReference makes the Data look up the key again whenever the active resource
        // dictionary changes. A key that does not exist leaves the Path visible but empty.
        path.SetResourceReference(Path.DataProperty, key);
    }

    public static string? GetKey(DependencyObject d) => (string?)d.GetValue(KeyProperty);
    public static void SetKey(DependencyObject d, string? value) => d.SetValue(KeyProperty, value);

    public static Geometry? GetData(DependencyObject d) => (Geometry?)d.GetValue(DataProperty);
    public static void SetData(DependencyObject d, Geometry? value) => d.SetValue(DataProperty, value);

    public static double GetSize(DependencyObject d) => (double)d.GetValue(SizeProperty);
    public static void SetSize(DependencyObject d, double value) => d.SetValue(SizeProperty, value);
}
