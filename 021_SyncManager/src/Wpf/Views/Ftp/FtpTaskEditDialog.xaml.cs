/*
 * Hosts the FTP task wizard modally and routes the view model's close, cancel and remote-picker
 * requests to window actions. These handlers are unhooked on Closed, so the view model keeps no
 * reference to the closed window.
 */
using System;
using System.Windows;
using SyncManager.Wpf.Controls;
using SyncManager.Wpf.ViewModels.Ftp;

namespace SyncManager.Wpf.Views.Ftp;

/// <summary>
/// Modaler Assistent zum Erstellen und Bearbeiten einer FTP-Aufgabe.
/// </summary>
public partial class FtpTaskEditDialog : Window
{
    public FtpTaskEditDialog(FtpTaskEditViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        Action? onClose = null, onCancel = null;
        Action<FtpRemotePickerViewModel>? onPicker = null;
        void Close(bool result)
        {
            // Setting DialogResult throws InvalidOperationException when the window was opened
            // with Show instead of ShowDialog, and the window then just closes without a result.
            try { DialogResult = result; } catch (InvalidOperationException) { /* Fenster nicht modal angezeigt */ }
            this.Close();
        }

        onClose = () => Close(true);
        onCancel = () => Close(false);
        onPicker = picker =>
        {
            // The remote browser is owned by this wizard, so it stays in front of the wizard
            // rather than the main window.
            var dlg = new FtpBrowserDialog(picker) { Owner = this };
            dlg.ShowDialog();
        };
        viewModel.RequestClose += onClose;
        viewModel.RequestCancel += onCancel;
        viewModel.RequestRemotePicker += onPicker;
        Closed += (_, _) =>
        {
            viewModel.RequestClose -= onClose;
            viewModel.RequestCancel -= onCancel;
            viewModel.RequestRemotePicker -= onPicker;
        };

        WizardWindow.Attach(this, () => viewModel.CancelCommand.Execute(null));
    }
}
