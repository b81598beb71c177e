/*
 * A text prompt window: title, prompt and initial text are set, the text is focused and selected
 * on load, and Answer exposes what was typed.
 */
using System.Windows;

namespace SyncManager.Wpf.Views;

/// <summary>Caixa de entrada de texto de <see cref="Services.IDialogService.AskText"/>.</summary>
public partial class InputWindow : Window
{
    public InputWindow(string title, string prompt, string initial)
    {
        InitializeComponent();
        Title = title;
        Prompt.Text = prompt;
        Input.Text = initial;
        Loaded += (_, _) => { Input.Focus(); Input.SelectAll(); };
    }

    public string Answer => Input.Text;

    /// <summary>
    /// Setting DialogResult closes the modal window and makes ShowDialog return true.
    /// </summary>
    private void OnOk(object sender, RoutedEventArgs e) => DialogResult = true;
}
