/*
 * Implements the dialog service with WPF windows and the Win32 file and folder dialogs, each owned
 * by the active window or, if none is active, the main window. Cancellable prompts return null
 * unless the user confirms. OpenFolder reports failures in an error box instead of throwing. The
 * log service is used only to find the log folder.
 */
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;
using SyncManager.Core.Abstractions;
using SyncManager.Wpf.Views;

namespace SyncManager.Wpf.Services;

// Implementação dos diálogos com as janelas do WPF; o dono é sempre a janela ativa.
public sealed class DialogService : IDialogService
{
    private readonly ILogService _log;

    public DialogService(ILogService log) => _log = log;

    /// <summary>
    /// The owner is looked up on every call, so a dialog opened from a child dialog is owned by
    /// that child. It is null when no Application exists, and the owner-less overloads are used
    /// then.
    /// </summary>
    private static Window? Owner =>
        System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
        ?? System.Windows.Application.Current?.MainWindow;

    public string? BrowseFolder(string? initialPath, string title)
    {
        var dialog = new OpenFolderDialog { Title = title };
        // A missing or blank initial path is ignored, so the dialog starts at its own default
        // location.
        if (!string.IsNullOrWhiteSpace(initialPath) && System.IO.Directory.Exists(initialPath))
            dialog.InitialDirectory = initialPath;
        // ShowDialog returns bool?, and only true counts, so cancelling or closing the dialog
        // returns null.
        return (Owner is { } owner ? dialog.ShowDialog(owner) : dialog.ShowDialog()) == true ? dialog.FolderName : null;
    }

    private static MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image,
        MessageBoxResult defaultResult = MessageBoxResult.None) =>
        Owner is { } owner
            ? MessageBox.Show(owner, message, title, buttons, image, defaultResult)
            : MessageBox.Show(message, title, buttons, image, defaultResult);

    // Um aviso mostra o ícone de alerta e começa em "Não".
    public bool Confirm(string title, string message, bool isWarning) =>
        Show(message, title, MessageBoxButton.YesNo,
            isWarning ? MessageBoxImage.Warning : MessageBoxImage.Question,
            isWarning ? MessageBoxResult.No : MessageBoxResult.Yes) == MessageBoxResult.Yes;

    public void ShowError(string title, string message) => Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);

    public void ShowInfo(string title, string message) => Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);

    public string? AskSaveFile(string title, string? suggestedName, string filter)
    {
        // A null suggested name becomes an empty file name box.
        var dialog = new SaveFileDialog { Title = title, FileName = suggestedName ?? "", Filter = filter };
        return (Owner is { } owner ? dialog.ShowDialog(owner) : dialog.ShowDialog()) == true ? dialog.FileName : null;
    }

    public string? AskText(string title, string prompt, string? initial)
    {
        // With a null Owner the window is shown unowned.
        var window = new InputWindow(title, prompt, initial ?? "") { Owner = Owner };
        return window.ShowDialog() == true ? window.Answer : null;
    }

    public DeleteChoice AskDeleteChoice(DeleteChoiceRequest request)
    {
        var window = new DeleteChoiceWindow(request) { Owner = Owner };
        window.ShowDialog();
        // The choice is returned however the window was closed, so closing without choosing
        // returns whatever value the window holds at that moment.
        return window.Choice;
    }

    public void OpenFolder(string path)
    {
        try
        {
            // The folder is created first so that Explorer always opens an existing folder; an
            // existing folder is not an error.
            System.IO.Directory.CreateDirectory(path);
            // The path is quoted so that a path with spaces reaches Explorer as a single argument.
            Process.Start(new ProcessStartInfo("explorer.exe", "\"" + path + "\"") { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            ShowError("Não foi possível abrir a pasta", ex.Message);
        }
    }

    public void OpenLogFolder() => OpenFolder(_log.LogDirectory);
}
