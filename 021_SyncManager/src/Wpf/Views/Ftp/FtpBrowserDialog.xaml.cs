/*
 * Hosts the remote picker view model in a window. The window subscribes to the view model's close
 * and create-task requests and removes those handlers on Closed, so the view model does not keep
 * the window referenced. Loading starts when the window is loaded, and selections in the two trees
 * are passed to the view model.
 */
using System.Windows;
using SyncManager.Wpf.Controls;
using SyncManager.Wpf.ViewModels.Ftp;

namespace SyncManager.Wpf.Views.Ftp;

/// <summary>Remote folder browser (standalone or as picker); loads both panes when shown.</summary>
public partial class FtpBrowserDialog : Window
{
    private readonly FtpRemotePickerViewModel _viewModel;

    public FtpBrowserDialog(FtpRemotePickerViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;

        Action<bool> onClose = result =>
        {
            // Setting DialogResult throws InvalidOperationException when the window was not opened
            // with ShowDialog, so the same close path also works for a window shown without it.
            try { DialogResult = result; } catch (InvalidOperationException) { }
            Close();
        };
        // The task editor opens modal and owned by this window.
        Action<FtpTaskEditViewModel> onCreateTask = editVm => new FtpTaskEditDialog(editVm) { Owner = this }.ShowDialog();
        viewModel.RequestClose += onClose;
        viewModel.RequestCreateTaskDialog += onCreateTask;
        Closed += (_, _) =>
        {
            viewModel.RequestClose -= onClose;
            viewModel.RequestCreateTaskDialog -= onCreateTask;
        };

        Loaded += async (_, _) => await viewModel.LoadAsync();
        // The close action given to WizardWindow.Attach goes through the view model's CloseCommand
        // instead of closing the window directly.
        WizardWindow.Attach(this, () => viewModel.CloseCommand.Execute(null));
    }

    /// <summary>
    /// A selected item that is not an FsNode clears the selection to null.
    /// </summary>
    private void OnRemoteSelected(object sender, RoutedPropertyChangedEventArgs<object> e) => _viewModel.SelectedNode = e.NewValue as FsNode;

    private void OnLocalSelected(object sender, RoutedPropertyChangedEventArgs<object> e) => _viewModel.SelectedLocalNode = e.NewValue as FsNode;
}
