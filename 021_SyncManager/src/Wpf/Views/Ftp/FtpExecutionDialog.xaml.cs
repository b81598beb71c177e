/*
 * Starts an FTP transfer once the modal window has loaded, and closes the window or scrolls the
 * log to its end when the view model asks.
 */
using System.Windows;
using SyncManager.Wpf.ViewModels.Ftp;

namespace SyncManager.Wpf.Views.Ftp;

/// <summary>
/// Modaler Dialog, der eine FTP-Aufgabe ausführt und das
/// Ergebnis zeigt.
/// </summary>
public partial class FtpExecutionDialog : Window
{
    private readonly FtpExecutionViewModel _viewModel;

    public FtpExecutionDialog(FtpExecutionViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        _viewModel.RequestClose += () => Close();
        _viewModel.RequestScrollToBottom += () => Dispatcher.InvokeAsync(() => ExecutionLogScrollViewer.ScrollToEnd());

        Loaded += async (_, _) =>
        {
            // Loaded can fire more than once, so a transfer that is already running is not started
            // again.
            if (_viewModel.IsRunning) return;
            await _viewModel.StartTransferAsync();
        };
    }
}
