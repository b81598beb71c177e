/*
 * Builds a lazily loaded tree of folder and file nodes for a TreeView, fed either from the local
 * disk or from a remote directory browser. Each directory node holds a loader delegate. Expanding
 * the node calls EnsureLoadedAsync, which awaits the loader and replaces the placeholder child
 * with the real children. The static factories build the first level, and every child directory
 * gets a loader that builds its own level the same way. Local nodes share one optional
 * FtpSelectionModel that answers their tri-state checkbox, while remote nodes have none.
 */
using System.Collections.ObjectModel;
using System.IO;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Filtering;
using SyncManager.Core.Models;
using SyncManager.Wpf.Mvvm;

namespace SyncManager.Wpf.ViewModels.Ftp;

/// <summary>
/// Nó da árvore de arquivos compartilhada por Origem e Destino. O nó decide como
/// carregar os próprios filhos (local: <see cref="Directory"/>; FTP: o provedor remoto),
/// de modo que a mesma <c>TreeView</c> serve aos dois lados.
///
/// Quando há um <see cref="FtpSelectionModel"/>, o nó mostra SEMPRE o checkbox de
/// seleção.
/// </summary>
public sealed class FsNode : ObservableObject
{
    /// <summary>
    /// A shared dummy child that gives unloaded directories an expander. As a file node with no
    /// loader it never loads itself, and RefreshState skips it.
    /// </summary>
    private static readonly FsNode Placeholder = new("…", string.Empty, string.Empty, false, null);

    private readonly FsNodeLoader? _loader;
    private readonly FtpSelectionModel? _selection;
    private bool _isExpanded;
    private bool _isSelected;
    private bool _isLoading;
    /// <summary>
    /// Set only after a successful load, so a failed load is retried on the next EnsureLoadedAsync.
    /// </summary>
    private bool _loaded;
    private string? _error;

    public ObservableCollection<FsNode> Children { get; } = new();

    public FsNode(string name, string fullPath, string relativePath, bool isDirectory, FsNodeLoader? loader, FtpSelectionModel? selection = null, FsNode? parent = null, string info = "")
    {
        Name = name;
        FullPath = fullPath;
        RelativePath = relativePath;
        IsDirectory = isDirectory;
        _loader = loader;
        _selection = selection;
        Parent = parent;
        Info = info;
        // Nodes without a loader, such as files, start with no children.
        if (isDirectory && loader is not null)
            Children.Add(Placeholder);
    }

    public string Name { get; }
    public string FullPath { get; }
    public string RelativePath { get; }
    public bool IsDirectory { get; }
    public FsNode? Parent { get; }
    public string Info { get; }

    public string Glyph => IsDirectory ? "📁" : "📄";

    public bool ShowCheckBox => _selection is not null;

    public bool IsLoading
    {
        get => _isLoading;
        private set => SetProperty(ref _isLoading, value);
    }

    public string? Error
    {
        get => _error;
        private set { if (SetProperty(ref _error, value)) OnPropertyChanged(nameof(HasError)); }
    }

    public bool HasError => !string.IsNullOrEmpty(_error);

    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

    /// <summary>Resumo legível da seleção FTP deste nó (sem seleção, mostra <see cref="Info"/>).</summary>
    public string StateText
    {
        get
        {
            // Without a selection model the column shows Info: a date for local folders, a size
            // for files, or "diretório" for remote folders.
            if (_selection is null) return Info;
            return IsChecked switch
            {
                true => "Incluída",
                false => "Fora da tarefa",
                null => "Parcial",
            };
        }
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // Loading starts only when a directory actually becomes expanded, and the call is not
            // awaited. EnsureLoadedAsync catches its own failures into Error.
            if (!SetProperty(ref _isExpanded, value)) return;
            if (value && IsDirectory) _ = EnsureLoadedAsync();
        }
    }

    public bool? IsChecked
    {
        // Null from GetState is the partial state, shown as the indeterminate checkbox.
        get => _selection is null ? false : _selection.GetState(RelativePath, IsDirectory);
        set
        {
            // The incoming value is ignored and the state toggles: true becomes false, while false
            // and null both become true, so clicking a partial folder checks it.
            if (_selection is null) return;
            var current = _selection.GetState(RelativePath, IsDirectory);
            _selection.SetChecked(RelativePath, current != true);
        }
    }

    /// <summary>Recalcula o estado visual do nó e de todos os filhos já carregados.</summary>
    public void RefreshState()
    {
        OnPropertyChanged(nameof(IsChecked));
        OnPropertyChanged(nameof(StateText));
        foreach (var child in Children)
        {
            if (!ReferenceEquals(child, Placeholder)) child.RefreshState();
        }
    }

    // ---------------------------------------------------------------- carga

    public async Task EnsureLoadedAsync(CancellationToken ct = default)
    {
        // IsLoading stops a second load of the same node from starting while one is already
        // running.
        if (_loaded || _loader is null || IsLoading) return;
        IsLoading = true;
        Error = null;
        try
        {
            var children = await _loader(this, ct);
            // Clearing after the await keeps the placeholder visible while the listing is in
            // progress.
            Children.Clear();
            foreach (var c in children) Children.Add(c);
            _loaded = true;
        }
        catch (Exception ex)
        {
            // On failure the node keeps no children and holds the exception message in Error.
            Children.Clear();
            Error = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>Descarta o que já foi carregado e recarrega o nó agora.</summary>
    public async Task ReloadAsync(CancellationToken ct = default)
    {
        _loaded = false;
        Children.Clear();
        await EnsureLoadedAsync(ct);
    }

    // ------------------------------------------------------------ fábricas

    /// <summary>Raiz local: carrega a pasta em uma tarefa de segundo plano.</summary>
    public static async Task<List<FsNode>> LoadLocalRootAsync(string rootPath, FtpSelectionModel? selection, CancellationToken ct = default)
    {
        // A missing root throws here, while failures in deeper folders are caught per node by
        // EnsureLoadedAsync.
        if (!Directory.Exists(rootPath))
            throw new DirectoryNotFoundException($"Pasta local não encontrada: {rootPath}");

        return (await LocalChildrenAsync(null, string.Empty, rootPath, selection, ct)).ToList();
    }

    private static Task<IReadOnlyList<FsNode>> LocalChildrenAsync(FsNode? parent, string parentRel, string dir, FtpSelectionModel? selection, CancellationToken ct)
    {
        // The enumeration runs on a thread-pool task, and the token is checked before each entry.
        return Task.Run<IReadOnlyList<FsNode>>(() =>
        {
            var list = new List<FsNode>();
            var di = new DirectoryInfo(dir);

            // Folders come before files, and each group is sorted by name ignoring case.
            foreach (var sub in di.EnumerateDirectories().OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase))
            {
                ct.ThrowIfCancellationRequested();
                if ((sub.Attributes & FileAttributes.ReparsePoint) != 0) continue; // evita junction loops
                // Combine joins names with '/', so folder "b" under "a" gets "a/b", and at the
                // root it is just "b".
                var rel = Combine(parentRel, sub.Name);
                // Each folder's loader captures the same selection model and passes the node
                // itself as parent and path source, so listing proceeds one level at a time.
                list.Add(new FsNode(sub.Name, sub.FullName, rel, true,
                    new FsNodeLoader((n, token) => LocalChildrenAsync(n, n.RelativePath, n.FullPath, selection, token)),
                    selection, parent, sub.LastWriteTime.ToString("dd/MM/yyyy")));
            }

            foreach (var f in di.EnumerateFiles().OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase))
            {
                ct.ThrowIfCancellationRequested();
                var rel = Combine(parentRel, f.Name);
                list.Add(new FsNode(f.Name, f.FullName, rel, false, null, selection, parent, FormatSize(f.Length)));
            }

            return list;
        }, ct);
    }

    /// <summary>Raiz remota: lista o diretório <paramref name="remotePath"/> do provedor informado.</summary>
    public static async Task<List<FsNode>> LoadRemoteRootAsync(IFtpDirectoryBrowser browser, FtpConnectionProfile profile, string remotePath, CancellationToken ct = default, string? password = null)
    {
        var items = await browser.ListDirectoryAsync(profile, remotePath, ct, password);
        return items.Select(i => FromRemote(browser, profile, i, null, password)).ToList();
    }

    private static FsNode FromRemote(IFtpDirectoryBrowser browser, FtpConnectionProfile profile, FtpRemoteItem item, FsNode? parent, string? password)
    {
        var loader = item.IsDirectory
            ? new FsNodeLoader(async (n, ct) =>
            {
                var children = await browser.ListDirectoryAsync(profile, n.FullPath, ct, password);
                return children.Select(c => FromRemote(browser, profile, c, n, password)).ToList();
            })
            : null;

        var info = item.IsDirectory ? "diretório" : FormatSize(item.Size);
        // Remote nodes get an empty relative path and no selection model, so they show no checkbox
        // and StateText falls back to Info.
        return new FsNode(item.Name, item.FullPath, string.Empty, item.IsDirectory, loader, null, parent, info);
    }

    // ------------------------------------------------------------ utilitários

    private static string Combine(string parentRel, string name) => string.IsNullOrEmpty(parentRel) ? name : parentRel + '/' + name;

    public static string FormatSize(long bytes)
    {
        string[] u = { "B", "KB", "MB", "GB" };
        double v = bytes;
        int i = 0;
        // Divides by 1024 until the value is below 1024 or the unit is GB. For example, 1536 gives
        // "1.5 KB", 2048 gives "2 KB", and sizes beyond GB stay in GB.
        while (v >= 1024 && i < u.Length - 1) { v /= 1024; i++; }
        return $"{v:0.#} {u[i]}";
    }
}
