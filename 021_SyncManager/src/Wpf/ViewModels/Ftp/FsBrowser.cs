using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SyncManager.Wpf.ViewModels.Ftp;

/// <summary>
/// Carrega os filhos de um nó do seletor de caminho remoto.
/// </summary>
public delegate Task<IReadOnlyList<FsNode>> FsNodeLoader(FsNode parent, CancellationToken ct);
