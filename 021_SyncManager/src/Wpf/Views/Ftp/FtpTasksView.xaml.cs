/*
 * Shows modal dialogs for FTP tasks. On each DataContext change, Attach moves the edit-task and
 * checklist request subscriptions to the new FtpTasksViewModel. The handlers open
 * FtpTaskEditDialog or FtpChecklistDialog, owned by the window that hosts this control.
 */
using System.Windows;
using System.Windows.Controls;
using SyncManager.Wpf.ViewModels.Ftp;

namespace SyncManager.Wpf.Views.Ftp;

public partial class FtpTasksView : UserControl
{
    private FtpTasksViewModel? _subscribed;

    public FtpTasksView()
    {
        InitializeComponent();
        DataContextChanged += (_, e) => Attach(e.NewValue as FtpTasksViewModel);
    }

    private void Attach(FtpTasksViewModel? vm)
    {
        // Re-attaching the same instance does nothing, so handlers are never doubled.
        if (ReferenceEquals(_subscribed, vm)) return;
        if (_subscribed is not null)
        {
            _subscribed.RequestEditTaskDialog -= OnRequestEditTask;
            _subscribed.RequestChecklistDialog -= OnRequestChecklist;
        }

        _subscribed = vm;
        if (vm is not null)
        {
            vm.RequestEditTaskDialog += OnRequestEditTask;
            vm.RequestChecklistDialog += OnRequestChecklist;
        }
    }

    private void OnRequestEditTask(FtpTaskEditViewModel editVm)
    {
        // GetWindow yields null while the control is not inside a window, and the dialog then has
        // no owner.
        var owner = Window.GetWindow(this);
        var dialog = new FtpTaskEditDialog(editVm) { Owner = owner };
        dialog.ShowDialog();
    }

    private void OnRequestChecklist(FtpChecklistViewModel checkVm)
    {
        var owner = Window.GetWindow(this);
        var dialog = new FtpChecklistDialog(checkVm) { Owner = owner };
        dialog.ShowDialog();
    }
}
