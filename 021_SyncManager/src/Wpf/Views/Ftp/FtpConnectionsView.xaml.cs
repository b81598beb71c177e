/*
 * Turns requests from the view model into modal dialogs. Whenever the DataContext changes, Attach
 * moves the three dialog-request subscriptions from the old FtpConnectionsViewModel to the new
 * one. A DataContext of any other type only removes the old subscriptions. Each handler opens its
 * matching window, owned by the window that hosts this control.
 */
using System.Windows;
using System.Windows.Controls;
using SyncManager.Wpf.ViewModels.Ftp;

namespace SyncManager.Wpf.Views.Ftp;

public partial class FtpConnectionsView : UserControl
{
    /// <summary>
    /// The view model whose events are hooked right now, kept so they can be unhooked before
    /// switching; null when none is attached.
    /// </summary>
    private FtpConnectionsViewModel? _subscribed;

    public FtpConnectionsView()
    {
        InitializeComponent();
        DataContextChanged += (_, e) => Attach(e.NewValue as FtpConnectionsViewModel);
    }

    private void Attach(FtpConnectionsViewModel? vm)
    {
        // Attaching the same instance again returns early, so each handler is never added twice
        // and no dialog opens twice.
        if (ReferenceEquals(_subscribed, vm))
            return;
        if (_subscribed is not null)
        {
            _subscribed.RequestEditConnectionDialog -= OnRequestEditConnection;
            _subscribed.RequestDiagnosticsDialog -= OnRequestDiagnostics;
            _subscribed.RequestBrowserDialog -= OnRequestBrowser;
        }

        _subscribed = vm;
        if (vm is not null)
        {
            vm.RequestEditConnectionDialog += OnRequestEditConnection;
            vm.RequestDiagnosticsDialog += OnRequestDiagnostics;
            vm.RequestBrowserDialog += OnRequestBrowser;
        }
    }

    private void OnRequestEditConnection(FtpConnectionEditViewModel editVm)
    {
        // Window.GetWindow returns null while the control is not inside a window, and the dialog
        // then opens without an owner.
        var owner = Window.GetWindow(this);
        var dialog = new FtpConnectionEditDialog(editVm) { Owner = owner };
        dialog.ShowDialog();
    }

    private void OnRequestBrowser(FtpRemotePickerViewModel browserVm)
    {
        var owner = Window.GetWindow(this);
        var dialog = new FtpBrowserDialog(browserVm) { Owner = owner };
        dialog.ShowDialog();
    }

    private void OnRequestDiagnostics(FtpDiagnosticsViewModel diagVm)
    {
        var owner = Window.GetWindow(this);
        var dialog = new FtpDiagnosticsDialog(diagVm) { Owner = owner };
        dialog.ShowDialog();
    }
}
