/*
 * Shows the checklist view model and, on each request, opens the execution dialog modal and owned
 * by this window; both handlers are removed when the window closes.
 */
using System.Windows;
using SyncManager.Wpf.ViewModels.Ftp;

namespace SyncManager.Wpf.Views.Ftp;

/// <summary>Checklist of the proposed FTP actions; the only way to the execution dialog.</summary>
public partial class FtpChecklistDialog : Window
{
    public FtpChecklistDialog(FtpChecklistViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        // The handler is stored in a variable so that exactly the same delegate can be removed on
        // Closed.
        Action onClose = Close;
        Action<FtpExecutionViewModel> onExecution = execVm => new FtpExecutionDialog(execVm) { Owner = this }.ShowDialog();
        viewModel.RequestClose += onClose;
        viewModel.RequestExecutionDialog += onExecution;
        Closed += (_, _) =>
        {
            viewModel.RequestClose -= onClose;
            viewModel.RequestExecutionDialog -= onExecution;
        };
    }
}
