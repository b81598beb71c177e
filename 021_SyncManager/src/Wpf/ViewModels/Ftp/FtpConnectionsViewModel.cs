/*
 * Lists the saved FTP connection profiles and launches the dialogs for creating, editing, testing
 * and browsing them. The view model never opens windows itself: it builds a child view model
 * through an injected factory and raises a Request…Dialog event for the view to handle. Every
 * reload fetches all profiles from the connection service again, then rebuilds the bound
 * collection with the current filter applied and sorted by name. Edit and new-connection dialogs
 * hook their OnSaved event back to a reload, so a saved profile appears in the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SyncManager.Application.Ftp;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

public sealed class FtpConnectionsViewModel : ObservableObject
{
    private readonly IFtpConnectionService _connectionService;
    private readonly Func<FtpConnectionProfile, FtpConnectionEditViewModel> _editViewModelFactory;
    private readonly Func<FtpConnectionProfile, string, FtpDiagnosticsViewModel> _diagnosticsViewModelFactory;
    /// <summary>
    /// Optional factory; when it is null, BrowseCommand can never execute and ExecuteBrowse returns
    /// without raising an event.
    /// </summary>
    private readonly Func<FtpConnectionProfile, FtpRemotePickerViewModel>? _browserViewModelFactory;

    public ObservableCollection<FtpConnectionProfile> Connections { get; } = [];

    private FtpConnectionProfile? _selectedConnection;
    public FtpConnectionProfile? SelectedConnection
    {
        get => _selectedConnection;
        set
        {
            if (SetProperty(ref _selectedConnection, value))
            {
                // HasSelection is computed from SelectedConnection, so bindings to it only update
                // because of this explicit notification.
                OnPropertyChanged(nameof(HasSelection));
            }
        }
    }

    public bool HasSelection => SelectedConnection != null;

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set => SetProperty(ref _isLoading, value);
    }

    private string _filterText = string.Empty;
    public string FilterText
    {
        get => _filterText;
        set
        {
            if (SetProperty(ref _filterText, value))
            {
                // Each change to the filter starts a fresh reload from the service without
                // awaiting it; RefreshConnectionsAsync catches its own exceptions, so the
                // discarded task does not carry one.
                _ = RefreshConnectionsAsync();
            }
        }
    }

    public RelayCommand RefreshCommand { get; }
    public RelayCommand NewConnectionCommand { get; }
    public RelayCommand EditConnectionCommand { get; }
    public RelayCommand DeleteConnectionCommand { get; }
    public RelayCommand TestConnectionCommand { get; }
    public RelayCommand BrowseCommand { get; }

    public event Action<FtpConnectionEditViewModel>? RequestEditConnectionDialog;
    public event Action<FtpDiagnosticsViewModel>? RequestDiagnosticsDialog;
    public event Action<FtpRemotePickerViewModel>? RequestBrowserDialog;

    public FtpConnectionsViewModel(
        IFtpConnectionService connectionService,
        Func<FtpConnectionProfile, FtpConnectionEditViewModel> editViewModelFactory,
        Func<FtpConnectionProfile, string, FtpDiagnosticsViewModel> diagnosticsViewModelFactory,
        Func<FtpConnectionProfile, FtpRemotePickerViewModel>? browserViewModelFactory = null)
    {
        _browserViewModelFactory = browserViewModelFactory;
        _connectionService = connectionService;
        _editViewModelFactory = editViewModelFactory;
        _diagnosticsViewModelFactory = diagnosticsViewModelFactory;

        RefreshCommand = new RelayCommand(async () => await RefreshConnectionsAsync());
        NewConnectionCommand = new RelayCommand(ExecuteNewConnection);
        EditConnectionCommand = new RelayCommand(ExecuteEditConnection, () => HasSelection);
        DeleteConnectionCommand = new RelayCommand(async () => await ExecuteDeleteConnectionAsync(), () => HasSelection);
        TestConnectionCommand = new RelayCommand(async () => await ExecuteTestConnectionAsync(), () => HasSelection);
        // Browse needs both a selected profile and a browser factory.
        BrowseCommand = new RelayCommand(ExecuteBrowse, () => HasSelection && _browserViewModelFactory != null);
    }

    private void ExecuteBrowse()
    {
        // Repeats the CanExecute conditions in case the command runs while they do not hold.
        if (SelectedConnection == null || _browserViewModelFactory == null) return;
        var browser = _browserViewModelFactory(SelectedConnection);
        RequestBrowserDialog?.Invoke(browser);
    }

    public async Task InitializeAsync()
    {
        await RefreshConnectionsAsync();
    }

    /// <summary>
    /// Does the same thing as InitializeAsync; both simply run a full reload.
    /// </summary>
    public Task LoadConnectionsAsync()
    {
        return RefreshConnectionsAsync();
    }

    public async Task RefreshConnectionsAsync()
    {
        IsLoading = true;
        try
        {
            var connections = await _connectionService.GetAllAsync();
            // Clear runs only after the fetch succeeds, so if GetAllAsync throws, the previously
            // shown list stays in place.
            Connections.Clear();

            // Filtering is case-insensitive on Name or Host: "prod" matches a profile named
            // "Prod-01" or one with host "ftp.prod.local". An empty or whitespace-only filter
            // shows every profile.
            var filtered = string.IsNullOrWhiteSpace(FilterText)
                ? connections
                : connections.Where(c => c.Name.Contains(FilterText, StringComparison.OrdinalIgnoreCase) ||
                                         c.Host.Contains(FilterText, StringComparison.OrdinalIgnoreCase));

            foreach (var c in filtered.OrderBy(c => c.Name))
            {
                Connections.Add(c);
            }
        }
        catch (Exception ex)
        {
            // The error box is shown only when a WPF Application exists; otherwise the failure is
            // swallowed silently.
            if (System.Windows.Application.Current != null)
                System.Windows.MessageBox.Show($"Falha ao carregar conexões FTP: {ex.Message}", "Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
        finally
        {
            // Runs on success and on failure, so the loading indicator always turns off.
            IsLoading = false;
        }
    }

    private void ExecuteNewConnection()
    {
        var profile = new FtpConnectionProfile();
        var editVm = _editViewModelFactory(profile);
        // The reload on save is what makes the new profile show up, because the blank profile is
        // never added to Connections directly.
        editVm.OnSaved += async () => await RefreshConnectionsAsync();
        RequestEditConnectionDialog?.Invoke(editVm);
    }

    private void ExecuteEditConnection()
    {
        if (SelectedConnection == null) return;
        // The dialog receives SelectedConnection.Clone() rather than the listed object, and the
        // list is re-read from the service after a save.
        var editVm = _editViewModelFactory(SelectedConnection.Clone());
        editVm.OnSaved += async () => await RefreshConnectionsAsync();
        RequestEditConnectionDialog?.Invoke(editVm);
    }

    private async Task ExecuteDeleteConnectionAsync()
    {
        if (SelectedConnection == null) return;

        var result = System.Windows.MessageBox.Show(
            $"Deseja realmente excluir a conexão FTP \"{SelectedConnection.Name}\"?\nAs senhas salvas no cofre DPAPI do Windows também serão removidas.",
            "Confirmar Exclusão",
            System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Warning);

        if (result == System.Windows.MessageBoxResult.Yes)
        {
            try
            {
                // Deletes by Id and then reloads. If DeleteAsync throws, the reload is skipped and
                // only the error box appears.
                await _connectionService.DeleteAsync(SelectedConnection.Id);
                await RefreshConnectionsAsync();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Erro ao excluir perfil: {ex.Message}", "Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
    }

    private async Task ExecuteTestConnectionAsync()
    {
        if (SelectedConnection == null) return;

        try
        {
            // The password is fetched by profile Id on every test and passed to the diagnostics
            // factory along with the profile. If that fetch fails, no diagnostics dialog opens.
            var password = await _connectionService.GetPasswordAsync(SelectedConnection.Id);
            var diagnosticsVm = _diagnosticsViewModelFactory(SelectedConnection, password);
            RequestDiagnosticsDialog?.Invoke(diagnosticsVm);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Erro ao testar conexão: {ex.Message}", "Erro", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }
}
