/*
 * Presents planned FTP actions as selectable rows and, after safety checks, hands the selected
 * items to an execution view model. Each row writes its checkbox state back to the wrapped
 * FtpChecklistItem and calls back into the view model. The view model recomputes its counters from
 * the rows on every read and raises change notifications for them. Executing raises
 * RequestExecutionDialog with the new view model and then RequestClose.
 */
using System.Collections.ObjectModel;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

public sealed class ChecklistItemRow : ObservableObject
{
    private bool _isSelected;

    public FtpChecklistItem Item { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (SetProperty(ref _isSelected, value))
            {
                // The change is copied to the wrapped item, so the items later passed to execution
                // carry the chosen flags.
                Item.IsSelected = value;
                OnSelectionChanged?.Invoke();
            }
        }
    }

    public string RelativePath => Item.RelativePath;
    public FtpPlannedAction Action => Item.ProposedAction;
    public long SizeBytes => Item.FileSizeBytes;
    public string FormattedSize => FormatBytes(Item.FileSizeBytes);
    public string Reason => Item.StatusReason;

    public Action? OnSelectionChanged { get; set; }

    public ChecklistItemRow(FtpChecklistItem item)
    {
        Item = item;
        // The field is set directly, so building a row raises no notification and calls no
        // callback.
        _isSelected = item.IsSelected;
    }

    private static string FormatBytes(long bytes)
    {
        // Thresholds are in binary units: 1536 bytes gives "1.5 KB" and 3145728 gives "3.00 MB",
        // with the decimal separator following the current culture.
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{(bytes / 1024.0):F1} KB";
        if (bytes < 1024L * 1024 * 1024) return $"{(bytes / (1024.0 * 1024)):F2} MB";
        return $"{(bytes / (1024.0 * 1024 * 1024)):F2} GB";
    }
}

public sealed class FtpChecklistViewModel : ObservableObject
{
    private readonly FtpSyncTask _task;
    private readonly Func<FtpSyncTask, IReadOnlyList<FtpChecklistItem>, FtpExecutionViewModel>
        _executionViewModelFactory;
    private bool _confirmedRisk;
    private string _riskConfirmationText = string.Empty;

    public FtpSyncTask Task => _task;

    public ObservableCollection<ChecklistItemRow> Items { get; } = new();

    public int TotalItemsCount => Items.Count;
    /// <summary>
    /// Every counter re-scans Items on each read and nothing is cached, so UpdateCounts only needs
    /// to raise notifications.
    /// </summary>
    public int SelectedItemsCount => Items.Count(i => i.IsSelected);
    public int UploadCount => Items.Count(i => i.IsSelected && (i.Action == FtpPlannedAction.UploadNew || i.Action == FtpPlannedAction.UpdateExisting));
    /// <summary>
    /// Fixed at zero; no planned action is counted as a download.
    /// </summary>
    public int DownloadCount => 0;
    public int DeleteCount => Items.Count(i => i.IsSelected && i.Action == FtpPlannedAction.DeleteRemote);
    public long TotalSelectedBytes => Items.Where(i => i.IsSelected).Sum(i => i.SizeBytes);

    public string FormattedTotalBytes
    {
        get
        {
            var bytes = TotalSelectedBytes;
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1024 * 1024) return $"{(bytes / 1024.0):F1} KB";
            if (bytes < 1024L * 1024 * 1024) return $"{(bytes / (1024.0 * 1024)):F2} MB";
            return $"{(bytes / (1024.0 * 1024 * 1024)):F2} GB";
        }
    }

    public bool HasDeletions => DeleteCount > 0;
    /// <summary>
    /// Confirmation is demanded only when a selected item deletes remotely and the task asks for
    /// explicit checklist confirmation.
    /// </summary>
    public bool RequiresRiskConfirmation => HasDeletions && _task.RequireExplicitChecklistConfirmation;

    public bool ConfirmedRisk
    {
        get => _confirmedRisk;
        set
        {
            if (SetProperty(ref _confirmedRisk, value))
            {
                // CanExecute depends on this flag, so it is re-announced here; the other counters
                // do not change.
                OnPropertyChanged(nameof(CanExecute));
            }
        }
    }

    /// <summary>
    /// Nothing selected blocks execution. When deletions need confirmation, ConfirmedRisk must also
    /// be set.
    /// </summary>
    public bool CanExecute => SelectedItemsCount > 0 && (!RequiresRiskConfirmation || ConfirmedRisk);

    public RelayCommand SelectAllCommand { get; }
    public RelayCommand SelectNoneCommand { get; }
    public RelayCommand SelectOnlyUploadsCommand { get; }
    public RelayCommand ExecuteTransferCommand { get; }
    public RelayCommand CloseCommand { get; }

    /// <summary>Disparado para a janela fechar o diálogo.</summary>
    public event Action? RequestClose;

    /// <summary>Disparado quando a execução deve ser aberta na janela principal.</summary>
    public event Action<FtpExecutionViewModel>? RequestExecutionDialog;

    public FtpChecklistViewModel(
        FtpSyncTask task,
        IReadOnlyList<FtpChecklistItem> items,
        Func<FtpSyncTask, IReadOnlyList<FtpChecklistItem>, FtpExecutionViewModel>
            executionViewModelFactory)
    {
        _task = task;
        _executionViewModelFactory = executionViewModelFactory;

        foreach (var item in items)
        {
            var row = new ChecklistItemRow(item)
            {
                OnSelectionChanged = UpdateCounts
            };
            Items.Add(row);
        }

        SelectAllCommand = new RelayCommand(() => SetSelection(true));
        SelectNoneCommand = new RelayCommand(() => SetSelection(false));
        SelectOnlyUploadsCommand = new RelayCommand(SelectUploadsOnly);
        ExecuteTransferCommand = new RelayCommand(ExecuteTransfer, () => CanExecute);
        CloseCommand = new RelayCommand(() => RequestClose?.Invoke());
    }

    private void SetSelection(bool selected)
    {
        foreach (var item in Items)
        {
            item.IsSelected = selected;
        }
        // Rows whose value actually changes already trigger UpdateCounts; this final call also
        // covers the case where none changed.
        UpdateCounts();
    }

    private void SelectUploadsOnly()
    {
        foreach (var item in Items)
        {
            // Rows with any other action, including deletions, are cleared.
            item.IsSelected = item.Action == FtpPlannedAction.UploadNew || item.Action == FtpPlannedAction.UpdateExisting;
        }
        UpdateCounts();
    }

    private void UpdateCounts()
    {
        OnPropertyChanged(nameof(SelectedItemsCount));
        OnPropertyChanged(nameof(UploadCount));
        OnPropertyChanged(nameof(DownloadCount));
        OnPropertyChanged(nameof(DeleteCount));
        OnPropertyChanged(nameof(TotalSelectedBytes));
        OnPropertyChanged(nameof(FormattedTotalBytes));
        OnPropertyChanged(nameof(HasDeletions));
        OnPropertyChanged(nameof(RequiresRiskConfirmation));
        OnPropertyChanged(nameof(CanExecute));
    }

    private void ExecuteTransfer()
    {
        var selectedItems = Items.Where(i => i.IsSelected).Select(i => i.Item).ToList();

        // The prohibition is checked first. It rejects execution if any selected item is a remote
        // deletion, whatever the percentage limit.
        if (_task.ProhibitRemoteDeletions)
        {
            if (selectedItems.Any(i => i.ProposedAction == FtpPlannedAction.DeleteRemote))
            {
                System.Windows.MessageBox.Show(
                    "A trava de segurança 'Proibir Exclusões Remotas' está ativa nesta tarefa. Nenhuma exclusão no servidor FTP é permitida.",
                    "Trava de Segurança Violada",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                return;
            }
        }

        var totalItems = Items.Count;
        var deletedItems = selectedItems.Count(i => i.ProposedAction == FtpPlannedAction.DeleteRemote);
        if (totalItems > 0 && _task.MaxRemoteDeletePercentage > 0)
        {
            // The ratio is selected deletions over all rows, selected or not, and
            // MaxRemoteDeletePercentage is read as a fraction. With 10 rows and 3 deletions
            // selected the ratio is 0.3, which exceeds a limit of 0.25 and aborts. A limit of zero
            // or below skips this check.
            double percentage = (double)deletedItems / totalItems;
            if (percentage > _task.MaxRemoteDeletePercentage)
            {
                System.Windows.MessageBox.Show(
                    $"A quantidade de exclusões remotas ({deletedItems} itens = {percentage:P1}) excede o limite configurado de segurança ({_task.MaxRemoteDeletePercentage:P1}).\nTransferência abortada por segurança.",
                    "Limite de Exclusão Excedido",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                return;
            }
        }

        // Only the selected items are passed on; the factory decides how the execution view model
        // is built.
        var execVm = _executionViewModelFactory.Invoke(_task, selectedItems);

        // The execution dialog is requested before this dialog asks to close.
        RequestExecutionDialog?.Invoke(execVm);
        RequestClose?.Invoke();
    }
}
