/*
 * Lists past sync executions with a per-profile filter and shows the items of the selected
 * execution. LoadAsync refills Rows and ProfileNames from the repository and then restores the
 * selection. Setting Selected starts LoadItemsAsync, which fills Items and DetailTitle. The UI
 * binds to View, a filtered view over Rows, so changing ProfileFilter only re-runs the filter and
 * does not query the repository again.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;
using SyncManager.Wpf.Services;
using Brushes = System.Windows.Media.Brushes;

namespace SyncManager.Wpf.ViewModels;

public sealed class HistoryViewModel : ObservableObject
{
    /// <summary>
    /// This entry is always first in ProfileNames, and as a filter value it means no filtering.
    /// </summary>
    private const string AllProfiles = "(todos os perfis)";

    private readonly IExecutionHistoryRepository _repo;
    private readonly IDialogService _dialogs;
    private HistoryRow? _selected;
    private string _profileFilter = AllProfiles;
    private string _detailTitle = "Selecione uma execução para ver os detalhes.";

    public ObservableCollection<HistoryRow> Rows { get; } = new();
    public ObservableCollection<HistoryItemRow> Items { get; } = new();
    public ObservableCollection<string> ProfileNames { get; } = new();

    public HistoryViewModel(IExecutionHistoryRepository repo, IDialogService dialogs)
    {
        _repo = repo;
        _dialogs = dialogs;

        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        // Execute dereferences Selected without a null check, so it depends on CanExecute
        // requiring a selected row whose safety folder is set and still exists on disk.
        OpenSafetyFolderCommand = new RelayCommand(
            () => _dialogs.OpenFolder(Selected!.History.SafetyFolder),
            () => Selected?.History.SafetyFolder is { } f && Directory.Exists(f));
        OpenLogsCommand = new RelayCommand(() => _dialogs.OpenLogFolder());
        // Raises RerunRequested with the profile id of the selected execution, and is enabled only
        // when that execution still has a ProfileId.
        RerunCommand = new RelayCommand(
            () => RerunRequested?.Invoke(Selected!.History.ProfileId!.Value),
            () => Selected?.History.ProfileId != null);

        var view = new ListCollectionView(Rows);
        // The predicate reads _profileFilter each time it runs, so ProfileFilter's setter must
        // call View.Refresh for a new value to take effect.
        view.Filter = o => _profileFilter == AllProfiles || ((HistoryRow)o).ProfileName == _profileFilter;
        View = view;
    }

    public ICollectionView View { get; }
    public AsyncRelayCommand RefreshCommand { get; }
    public RelayCommand OpenSafetyFolderCommand { get; }
    public RelayCommand OpenLogsCommand { get; }
    public RelayCommand RerunCommand { get; }
    public event Action<int>? RerunRequested;

    public bool HasSelection => _selected != null;

    public string DetailTitle
    {
        get => _detailTitle;
        private set => SetProperty(ref _detailTitle, value);
    }

    public string ProfileFilter
    {
        get => _profileFilter;
        set { if (SetProperty(ref _profileFilter, value)) View.Refresh(); }
    }

    public HistoryRow? Selected
    {
        get => _selected;
        set
        {
            // HasSelection is computed from _selected, so its change must be raised by hand
            // whenever the selection changes.
            if (SetProperty(ref _selected, value))
            {
                OnPropertyChanged(nameof(HasSelection));
                _ = LoadItemsAsync();
            }
        }
    }

    public async Task LoadAsync()
    {
        // The Id is saved before Rows is cleared so that the same execution can be selected again
        // after the reload, with the first row as fallback.
        var keep = Selected?.History.Id;
        var list = await _repo.ListAsync(500);
        Rows.Clear();
        foreach (var h in list) Rows.Add(new HistoryRow(h));

        ProfileNames.Clear();
        ProfileNames.Add(AllProfiles);
        foreach (var n in list.Select(h => h.ProfileName).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
            ProfileNames.Add(n);
        // Resets the filter when the chosen profile no longer appears in the newest 500
        // executions, so the list does not end up empty for no visible reason.
        if (!ProfileNames.Contains(_profileFilter)) ProfileFilter = AllProfiles;

        Selected = Rows.FirstOrDefault(r => r.History.Id == keep) ?? Rows.FirstOrDefault();
        // This runs after Selected is set because LoadItemsAsync returns early for a null row and
        // would not update DetailTitle.
        if (Rows.Count == 0) DetailTitle = "Nenhuma execução registrada ainda.";
    }

    private async Task LoadItemsAsync()
    {
        // Items is cleared before the await so the previous execution's items disappear at once,
        // even while the query is still running.
        Items.Clear();
        var row = Selected;
        if (row == null) return;
        var h = row.History;

        var items = await _repo.GetItemsAsync(h.Id, limit: 5000);
        // If the selection changed during the query, these results are dropped, because the newer
        // selection has started its own load.
        if (!ReferenceEquals(row, Selected)) return;

        foreach (var i in items)
        {
            var brush = i.Outcome switch
            {
                "Failed" => Presentation.Red,
                "Warning" => Presentation.Orange,
                "Cancelled" => Presentation.Gray,
                _ => Presentation.Dark
            };
            Items.Add(new HistoryItemRow(i.OperationType, i.RelativePath, i.Outcome, i.Message ?? "",
                i.Bytes > 0 ? Presentation.Bytes(i.Bytes) : "", brush));
        }

        DetailTitle = $"{h.ProfileName} — {h.SourcePath} → {h.TargetPath}" +
                      (h.Message == null ? "" : "   |   " + h.Message) +
                      (items.Count >= 5000 ? "   |   (exibindo os primeiros 5.000 itens)" : "");
        // Asks WPF to re-query CanExecute, so buttons that depend on the selected execution update
        // without waiting for input.
        CommandManager.InvalidateRequerySuggested();
    }
}
