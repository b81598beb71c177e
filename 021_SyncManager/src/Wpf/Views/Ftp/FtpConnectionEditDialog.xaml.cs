/*
 * Connects the connection wizard view model to its window: close and cancel requests end the
 * dialog with true or false, browser requests open a modal FtpBrowserDialog, and the handlers are
 * removed on Closed. The PasswordBox is synchronized by hand in both directions, and each
 * direction compares values first so that an update does not echo back.
 */
using System.Windows;
using SyncManager.Wpf.Controls;
using SyncManager.Wpf.ViewModels.Ftp;

namespace SyncManager.Wpf.Views.Ftp;

/// <summary>Three-step FTP connection wizard; like FtpTaskEditDialog it closes on the view model's requests.</summary>
public partial class FtpConnectionEditDialog : Window
{
    private readonly FtpConnectionEditViewModel _viewModel;

    public FtpConnectionEditDialog(FtpConnectionEditViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;

        // This local function hides Window.Close, so the window's own method is called as
        // this.Close.
        void Close(bool result)
        {
            // DialogResult throws when the window was not opened with ShowDialog; the exception is
            // swallowed so that closing still happens.
            try { DialogResult = result; } catch (InvalidOperationException) { }
            this.Close();
        }

        Action onClose = () => Close(true), onCancel = () => Close(false);
        Action<FtpRemotePickerViewModel> onBrowser = picker => new FtpBrowserDialog(picker) { Owner = this }.ShowDialog();
        viewModel.RequestClose += onClose;
        viewModel.RequestCancel += onCancel;
        viewModel.RequestBrowser += onBrowser;
        Closed += (_, _) =>
        {
            viewModel.RequestClose -= onClose;
            viewModel.RequestCancel -= onCancel;
            viewModel.RequestBrowser -= onBrowser;
        };

        // The stored password arrives asynchronously; the box shows it once loaded.
        viewModel.PropertyChanged += (_, e) =>
        {
            // The comparison keeps this from looping with OnPasswordChanged, which writes in the
            // other direction.
            if (e.PropertyName == nameof(FtpConnectionEditViewModel.Password) && PasswordInput.Password != viewModel.Password)
                PasswordInput.Password = viewModel.Password;
        };
        // A password that was set before this handler was attached is shown once the window loads.
        Loaded += (_, _) => PasswordInput.Password = viewModel.Password;

        // Closing through WizardWindow counts as a cancel, so it goes through CancelCommand.
        WizardWindow.Attach(this, () => viewModel.CancelCommand.Execute(null));
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        // Only a real difference is written, so the value set by the view model does not come back
        // as a change.
        if (_viewModel.Password != PasswordInput.Password)
            _viewModel.Password = PasswordInput.Password;
    }
}
