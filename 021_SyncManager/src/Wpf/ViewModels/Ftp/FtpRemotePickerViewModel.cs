/*
 * Backs a two-pane browser that shows a remote FTP tree beside a local folder tree, opened either
 * to pick a remote directory or only to browse. LoadAsync cancels any earlier load, normalizes
 * CurrentPath and fills RemoteRoots through FsNode with the profile and optional password. It then
 * refreshes LocalRoots from LocalPath. Selecting a remote directory moves CurrentPath, and
 * confirming raises Picked with that path before RequestClose(true). CreateTaskCommand turns the
 * chosen local folder and the current remote path into a new sync task. Nothing is loaded until
 * LoadAsync or LoadLocalTreeAsync is called.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

/// <summary>
/// Explorador dual de FTP e diretório local.
/// </summary>
public sealed class FtpRemotePickerViewModel : ObservableObject
{
    private readonly IFtpDirectoryBrowser _browser;
    private readonly FtpConnectionProfile _profile;
    private readonly string? _password;
    /// <summary>
    /// Optional; without it, creating a task still raises RequestCreateTask but skips the editor
    /// dialog event.
    /// </summary>
    private readonly Func<FtpSyncTask, FtpTaskEditViewModel>? _createTaskVmFactory;

    private string _currentPath;
    private string _localPath;
    private string _selectedLocalPath = string.Empty;
    private bool _isLoading;
    private string _message = string.Empty;
    private string _connectionState = "Pronto para conectar";
    private FsNode? _selectedNode;
    private FsNode? _selectedLocalNode;
    /// <summary>
    /// Belongs to the latest LoadAsync call and is replaced on each call, so an earlier listing can
    /// be abandoned.
    /// </summary>
    private CancellationTokenSource? _cts;

    /// <summary>Raízes da árvore remota (FTP).</summary>
    public ObservableCollection<FsNode> RemoteRoots { get; } = new();

    /// <summary>Raízes da árvore local (computador).</summary>
    public ObservableCollection<FsNode> LocalRoots { get; } = new();

    public FtpRemotePickerViewModel(
        IFtpDirectoryBrowser browser,
        FtpConnectionProfile profile,
        string startPath,
        string? localPath = null,
        string? password = null,
        Func<FtpSyncTask, FtpTaskEditViewModel>? createTaskVmFactory = null)
    {
        _password = password;
        _browser = browser;
        _profile = profile;
        _createTaskVmFactory = createTaskVmFactory;
        // Normalized at once, so UpCommand's check compares against the root "/".
        _currentPath = Normalize(startPath);

        // Determine initial local directory
        var initialLocal = !string.IsNullOrWhiteSpace(localPath)
            ? localPath
            : !string.IsNullOrWhiteSpace(profile.DefaultLocalPath)
                ? profile.DefaultLocalPath
                : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        // Fallback order: the explicit argument, then the profile default, then the user profile
        // folder. If the result is blank or not an existing directory, the process working
        // directory is used.
        if (string.IsNullOrWhiteSpace(initialLocal) || !Directory.Exists(initialLocal))
        {
            initialLocal = Environment.CurrentDirectory;
        }

        _localPath = initialLocal;
        _selectedLocalPath = initialLocal;

        RefreshCommand = new RelayCommand(async () => await LoadAsync());
        // Reloads whatever CurrentPath holds, the same as RefreshCommand.
        GoCommand = new RelayCommand(async () => await LoadAsync());
        // Moves to the parent and reloads, and is disabled at the root. Example: "/a/b" goes to
        // "/a", and "/a" goes to "/".
        UpCommand = new RelayCommand(
            async () =>
            {
                CurrentPath = ParentOf(CurrentPath);
                await LoadAsync();
            },
            () => CurrentPath != "/");

        BrowseLocalCommand = new RelayCommand(ExecuteBrowseLocal);
        CreateTaskCommand = new RelayCommand(ExecuteCreateTask, () => !string.IsNullOrWhiteSpace(LocalPath));

        ConfirmCommand = new RelayCommand(
            () =>
            {
                // Picked fires before RequestClose(true), so listeners get the path before the
                // close request.
                Picked?.Invoke(CurrentPath);
                RequestClose?.Invoke(true);
            },
            () => !string.IsNullOrWhiteSpace(CurrentPath));
        CloseCommand = new RelayCommand(() => RequestClose?.Invoke(false));
    }

    /// <summary>Título do navegador.</summary>
    public string Title => $"Navegador FTP — {_profile.Name}";

    /// <summary>Nome da conexão.</summary>
    public string ConnectionName => _profile.Name;

    /// <summary>Host e porta.</summary>
    public string ServerInfo => $"{_profile.Host}:{_profile.Port}";

    /// <summary>Protocolo da conexão.</summary>
    public string ProtocolLabel => _profile.Protocol switch
    {
        SyncManager.Core.Enums.FtpProtocol.FtpsExplicit => "FTPS (Explícito)",
        SyncManager.Core.Enums.FtpProtocol.FtpsImplicit => "FTPS (Implícito)",
        _ => "FTP (Padrão)",
    };

    /// <summary>Estado da conexão (Conectando / Conectado / Falha).</summary>
    public string ConnectionState
    {
        get => _connectionState;
        private set => SetProperty(ref _connectionState, value);
    }

    /// <summary>Caminho do diretório local selecionado como origem.</summary>
    public string LocalPath
    {
        get => _localPath;
        set
        {
            if (SetProperty(ref _localPath, value))
            {
                // LocalPath feeds HasLocalPane, the display text and CreateTaskCommand's
                // availability, so all three are refreshed.
                OnPropertyChanged(nameof(HasLocalPane));
                OnPropertyChanged(nameof(SelectedLocalPathDisplay));
                CreateTaskCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>Indica se há pasta local selecionada.</summary>
    public bool HasLocalPane => !string.IsNullOrEmpty(LocalPath);

    /// <summary>true quando aberto para escolher um destino/diretório remoto.</summary>
    public bool IsPickerMode { get; init; }

    /// <summary>true quando aberto para apenas navegar (inspeção manual do FTP/local).</summary>
    public bool IsStandaloneBrowser => !IsPickerMode;

    /// <summary>Caminho remoto atual.</summary>
    public string CurrentPath
    {
        get => _currentPath;
        set
        {
            if (SetProperty(ref _currentPath, value))
            {
                OnPropertyChanged(nameof(SelectedRemotePathDisplay));
            }
        }
    }

    /// <summary>Caminho local selecionado.</summary>
    public string SelectedLocalPath
    {
        get => _selectedLocalPath;
        set
        {
            if (SetProperty(ref _selectedLocalPath, value))
            {
                OnPropertyChanged(nameof(SelectedLocalPathDisplay));
                CreateTaskCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// A selected node's path, file or folder, takes priority; otherwise the current directory is
    /// used.
    /// </summary>
    public string SelectedRemotePath => _selectedNode?.FullPath ?? CurrentPath;

    /// <summary>
    /// Falls back from the selected local path to LocalPath, then to placeholder text.
    /// </summary>
    public string SelectedLocalPathDisplay =>
        string.IsNullOrWhiteSpace(SelectedLocalPath)
            ? (string.IsNullOrWhiteSpace(LocalPath) ? "(nenhum diretório local selecionado)" : LocalPath)
            : SelectedLocalPath;

    public string SelectedRemotePathDisplay =>
        string.IsNullOrWhiteSpace(SelectedRemotePath) ? "/" : SelectedRemotePath;

    public bool IsLoading
    {
        get => _isLoading;
        private set => SetProperty(ref _isLoading, value);
    }

    public string Message
    {
        get => _message;
        private set
        {
            if (SetProperty(ref _message, value))
            {
                OnPropertyChanged(nameof(HasMessage));
            }
        }
    }

    public bool HasMessage => !string.IsNullOrEmpty(_message);

    /// <summary>Nó remoto atualmente selecionado (TreeView remoto).</summary>
    public FsNode? SelectedNode
    {
        get => _selectedNode;
        set
        {
            if (!SetProperty(ref _selectedNode, value))
            {
                return;
            }

            // Only directories move CurrentPath, and this does not reload the listing.
            if (value is not null && value.IsDirectory)
            {
                CurrentPath = value.FullPath;
            }
        }
    }

    /// <summary>Nó local selecionado na TreeView local.</summary>
    public FsNode? SelectedLocalNode
    {
        get => _selectedLocalNode;
        set
        {
            if (!SetProperty(ref _selectedLocalNode, value))
            {
                return;
            }

            // Any local node becomes SelectedLocalPath; clearing the selection keeps the previous
            // path.
            if (value is not null)
            {
                SelectedLocalPath = value.FullPath;
            }
        }
    }

    public RelayCommand RefreshCommand { get; }
    public RelayCommand GoCommand { get; }
    public RelayCommand UpCommand { get; }
    public RelayCommand BrowseLocalCommand { get; }
    public RelayCommand CreateTaskCommand { get; }
    public RelayCommand ConfirmCommand { get; }
    public RelayCommand CloseCommand { get; }

    /// <summary>Caminho remoto escolhido.</summary>
    public event Action<string>? Picked;

    /// <summary>Solicita fechamento; true = escolhido.</summary>
    public event Action<bool>? RequestClose;

    /// <summary>Solicita abertura do diálogo de criação de tarefa.</summary>
    public event Action<FtpTaskEditViewModel>? RequestCreateTaskDialog;

    /// <summary>Solicita criação de nova tarefa.</summary>
    public event Action<FtpSyncTask>? RequestCreateTask;

    private void ExecuteBrowseLocal()
    {
        var dialog = new OpenFolderDialog
        {
            Title = "Selecionar pasta local de origem",
            Multiselect = false,
            InitialDirectory = Directory.Exists(LocalPath) ? LocalPath : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
        };

        // Only a confirmed, non-blank folder updates both local paths.
        if (dialog.ShowDialog() == true)
        {
            if (!string.IsNullOrWhiteSpace(dialog.FolderName))
            {
                LocalPath = dialog.FolderName;
                SelectedLocalPath = dialog.FolderName;
                // The local tree reload is started without being awaited.
                _ = LoadLocalTreeAsync();
            }
        }
    }

    private void ExecuteCreateTask()
    {
        // The source prefers the selected local node over the root local folder; the target falls
        // back to "/".
        var sourcePath = !string.IsNullOrWhiteSpace(SelectedLocalPath)
            ? SelectedLocalPath
            : LocalPath;

        var targetPath = !string.IsNullOrWhiteSpace(CurrentPath)
            ? CurrentPath
            : "/";

        // Checked here because the command's CanExecute only tests that LocalPath is non-blank.
        if (string.IsNullOrWhiteSpace(sourcePath) || !Directory.Exists(sourcePath))
        {
            Message = "Selecione uma pasta local existente antes de criar a tarefa.";
            return;
        }

        // Trailing separators are trimmed so a path ending in a separator still yields its last
        // folder name; an empty name switches to the generic task name.
        var folderName = Path.GetFileName(sourcePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        var taskName = !string.IsNullOrWhiteSpace(folderName)
            ? $"{_profile.Name} - {folderName}"
            : $"Sincronização {_profile.Name}";

        // New task defaults: mirror from the source, remote deletions prohibited, and explicit
        // checklist confirmation required.
        var newTask = new FtpSyncTask
        {
            Id = Guid.Empty, // Novo registro
            ConnectionProfileId = _profile.Id,
            Name = taskName,
            SourceLocalPath = sourcePath,
            TargetRemotePath = targetPath,
            SyncMethod = SyncManager.Core.Enums.FtpSyncMethod.MirrorSource,
            ProhibitRemoteDeletions = true,
            RequireExplicitChecklistConfirmation = true,
            IncludedRelativePaths = [""]
        };

        // One click can raise both events: the dialog event when a factory exists, and
        // RequestCreateTask every time.
        if (_createTaskVmFactory != null)
        {
            var taskVm = _createTaskVmFactory(newTask);
            RequestCreateTaskDialog?.Invoke(taskVm);
        }

        RequestCreateTask?.Invoke(newTask);
    }

    public async Task LoadAsync()
    {
        // Cancels any load still running before starting this one.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;

        IsLoading = true;
        ConnectionState = "Conectando…";
        Message = string.Empty;
        RemoteRoots.Clear();
        // CurrentPath can be set freely through its setter, so it is normalized before listing.
        CurrentPath = Normalize(CurrentPath);

        try
        {
            var roots = await FsNode.LoadRemoteRootAsync(_browser, _profile, CurrentPath, token, _password);
            // A newer call has cancelled this one, so it returns without filling the tree and
            // without loading the local tree.
            if (token.IsCancellationRequested)
            {
                return;
            }

            foreach (var node in roots)
            {
                RemoteRoots.Add(node);
            }

            ConnectionState = "Conectado";
            if (roots.Count == 0)
            {
                Message = "Diretório vazio.";
            }
        }
        catch (OperationCanceledException)
        {
            // Ignorado.
        }
        catch (Exception ex)
        {
            // ConnectionState and Message both report the failure; the local tree is still loaded
            // afterwards.
            ConnectionState = "Falha na conexão";
            Message = $"Falha ao listar \"{CurrentPath}\": {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }

        // Carrega local
        await LoadLocalTreeAsync();
    }

    public async Task LoadLocalTreeAsync()
    {
        // Cleared first, so a blank or missing LocalPath leaves the local pane empty.
        LocalRoots.Clear();
        if (string.IsNullOrWhiteSpace(LocalPath) || !Directory.Exists(LocalPath))
        {
            return;
        }

        try
        {
            var localRoots = await FsNode.LoadLocalRootAsync(LocalPath, null);
            foreach (var node in localRoots)
            {
                LocalRoots.Add(node);
            }
        }
        catch (Exception ex)
        {
            // The local error is added to any remote message instead of replacing it.
            Message = (HasMessage ? Message + " " : string.Empty) + $"Origem local: {ex.Message}";
        }
    }

    /// <summary>
    /// Turns backslashes into slashes, trims spaces, forces a leading slash and drops trailing
    /// slashes except on the root. Example: "a\b/" becomes "/a/b", and a blank or null path becomes
    /// "/".
    /// </summary>
    private static string Normalize(string path)
    {
        var p = (path ?? string.Empty).Replace('\\', '/').Trim();
        if (p.Length == 0) return "/";
        if (!p.StartsWith('/')) p = "/" + p;
        if (p.Length > 1) p = p.TrimEnd('/');
        return p;
    }

    private static string ParentOf(string path)
    {
        var p = Normalize(path);
        var idx = p.LastIndexOf('/');
        // idx <= 0 covers a top-level path like "/a", whose slash is at index 0, and "/" itself;
        // both return the root.
        return idx <= 0 ? "/" : p[..idx];
    }
}
