using System.Windows;
using SyncManager.Wpf.ViewModels.Ftp;

namespace SyncManager.Wpf.Views.Ftp;

/// <summary>
/// Modaler Dialog, der die Diagnose einer FTP-Verbindung beim Laden startet
/// und das Protokoll anzeigt.
/// </summary>
public partial class FtpDiagnosticsDialog : Window
{
    private readonly FtpDiagnosticsViewModel _viewModel;

    public FtpDiagnosticsDialog(FtpDiagnosticsViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        _viewModel.RequestClose += () => Close();
        // The event may be raised off the UI thread, so scrolling is marshalled through the
        // dispatcher.
        _viewModel.RequestScrollToBottom += () => Dispatcher.InvokeAsync(() => LogScrollViewer.ScrollToEnd());

        // Diagnostics start only once the window is shown and only when the start command allows
        // it.
        Loaded += async (_, _) =>
        {
            if (_viewModel.StartCommand.CanExecute(null))
            {
                await _viewModel.RunDiagnosticsAsync();
            }
        };
    }
}
