/*
 * Builds a sorted checklist of proposed actions by comparing the files selected in a sync task on
 * the local disk with those under the task's remote FTP folder. CompareAsync validates the source
 * folder and selection, then scans local files through ScanLocalFiles and ScanDirectoryRecursive
 * using the selection rules and exclusion filter. It then opens one FTP connection to list remote
 * files recursively and, when requested, gather checksum verdicts, closing the connection before
 * any comparison. Files are matched by relative path with '/' separators, case-insensitively. The
 * task's method picks the branch: download proposals driven by remote files, or upload proposals
 * driven by local files, plus orphaned remote files when mirroring.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Filtering;
using SyncManager.Core.Models;

namespace SyncManager.Infrastructure.Ftp
{
    /// <summary>
    /// Serviço de comparação de arquivos locais e remotos no FTP.
    /// Compara pela estratégia da tarefa (tamanho e data com a tolerância da tarefa, só tamanho, ou checksum
    /// quando o servidor suporta) em background,
    /// popula os itens selecionados (Checkboxes) e sugere ações (Copiar, Sobrescrever, Download).
    /// </summary>
    public sealed class FtpComparisonEngine : IFtpComparisonEngine
    {
        /// <summary>
        /// Supplies an unconnected client; CompareAsync connects, disconnects and disposes it.
        /// </summary>
        private readonly IFluentFtpClientFactory _clientFactory;

        /// <summary>
        /// Inicializa o motor de comparação de arquivos.
        /// </summary>
        public FtpComparisonEngine(IFluentFtpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyList<FtpChecklistItem>> CompareAsync(
            FtpSyncTask task,
            FtpConnectionProfile profile,
            IProgress<string>? statusProgress = null,
            CancellationToken ct = default)
        {
            statusProgress?.Report("Iniciando comparação e varredura de arquivos...");

            // === SCAN LOCAL FILES ===
            if (!Directory.Exists(task.SourceLocalPath))
            {
                throw new DirectoryNotFoundException($"Diretório de origem local não encontrado: {task.SourceLocalPath}");
            }

            // A selection whose entries all normalize to empty counts as no selection, so the
            // comparison refuses to run instead of treating the whole source as selected.
            if (!task.IncludedRelativePaths.Any(static path => FtpSelectionRules.Normalize(path).Length > 0))
            {
                throw new InvalidOperationException(
                    "Nenhuma pasta ou arquivo foi selecionado na tarefa. " +
                    "Defina a seleção persistente antes de comparar; uma seleção vazia não autoriza a sincronização da origem inteira.");
            }

            // Exclusion patterns from the task and its framework preset are merged; when there are
            // none, the empty filter excludes nothing.
            var effectiveExclusions = FtpFrameworkPresetHelper.ResolveAllExclusions(
                task.ExclusionPatterns, 
                task.FrameworkPreset, 
                task.SourceLocalPath);
            var pathFilter = effectiveExclusions.Count > 0
                ? new PathFilter(effectiveExclusions)
                : PathFilter.Empty;

            statusProgress?.Report("Escaneando arquivos locais...");
            // Local scanning finishes before any network work, so a missing or unreadable folder
            // fails without opening a connection.
            var localFiles = ScanLocalFiles(
                task.SourceLocalPath,
                task.IncludedRelativePaths,
                task.ExcludedRelativePaths,
                pathFilter);

            // === FETCH REMOTE FILES ===
            statusProgress?.Report($"Conectando ao servidor FTP {profile.Host}:{profile.Port}...");
            // Keyed case-insensitively by relative path like the local dictionary, so remote paths
            // differing only in case collapse into one entry, the last listed winning.
            var remoteFiles = new Dictionary<string, FtpListItem>(StringComparer.OrdinalIgnoreCase);
            // Holds only checksum verdicts the server actually produced, true for equal and false
            // for different; paths absent here fall back to size and date.
            var sameContent = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

            var client = await _clientFactory.CreateClientAsync(profile, null, null, ct);
            try
            {
                await client.Connect(ct);
                statusProgress?.Report("Listando diretório remoto no servidor...");

                string remoteBase = NormalizeFtpPath(task.TargetRemotePath);
                // A missing remote folder is not an error: the remote map stays empty, so every
                // selected local file becomes a new upload and a download finds nothing.
                bool exists = await client.DirectoryExists(remoteBase, ct);
                if (exists)
                {
                    // Listar recursivamente os arquivos remotos
                    var remoteItems = await client.GetListing(remoteBase, FtpListOption.Recursive, ct);
                    foreach (var item in remoteItems)
                    {
                        // Directories and links are skipped and only files are compared. Example:
                        // base "/site" and item "/site/css/a.css" give the key "css/a.css".
                        if (item.Type == FtpObjectType.File)
                        {
                            string relative = GetRelativeRemotePath(remoteBase, item.FullName);
                            if (!string.IsNullOrEmpty(relative))
                            {
                                remoteFiles[relative] = item;
                            }
                        }
                    }

                    // Checksum só quando a tarefa pede e o servidor suporta; sem suporte vale tamanho e data.
                    if (task.ComparisonStrategy == FtpComparisonStrategy.ChecksumIfSupported)
                    {
                        foreach (var kvp in localFiles)
                        {
                            // Only files present on both sides need a checksum.
                            if (!remoteFiles.TryGetValue(kvp.Key, out var remote)) continue;
                            var result = await client.CompareFile(kvp.Value.FullName, remote.FullName, FtpCompareOption.Checksum, ct);
                            // The first unsupported answer stops further checksum requests;
                            // verdicts already stored stay in use and the remaining files use size
                            // and date.
                            if (result == FtpCompareResult.ChecksumNotSupported) break;
                            // Other results, such as errors, store nothing for that path, leaving
                            // it to size and date.
                            if (result is FtpCompareResult.Equal or FtpCompareResult.NotEqual) sameContent[kvp.Key] = result == FtpCompareResult.Equal;
                        }
                    }
                }
            }
            finally
            {
                try 
                { 
                    // Cleanup uses CancellationToken.None so the disconnect still runs after the
                    // caller cancels, and any cleanup failure is swallowed so an exception from
                    // the try block is the one that propagates.
                    if (client.IsConnected) 
                    {
                        await client.Disconnect(CancellationToken.None);
                    }
                    client.Dispose(); 
                } 
                catch { }
            }

            // === COMPARE FILES ===
            statusProgress?.Report("Comparando diferenças entre local e remoto...");
            var checklist = new List<FtpChecklistItem>();
            // Records remote paths already paired with a local file, so the mirror pass treats
            // only the rest as orphans.
            var processedRemoteRelativePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Computed the same way as remoteBase; the root "/" normalizes to an empty string, so
            // base + "/" + relative still starts with a slash.
            string remoteBasePath = NormalizeFtpPath(task.TargetRemotePath);

            // Download compares from the remote side, so files that exist only locally produce no
            // item in this branch.
            if (task.Method == FtpSyncMethod.DownloadServer)
            {
                // Lógica de Download (Pull / Espelhamento Inverso)
                foreach (var kvp in remoteFiles)
                {
                    ct.ThrowIfCancellationRequested();
                    string relativePath = kvp.Key;
                    var remoteItem = kvp.Value;

                    bool isSelected = FtpSelectionRules.IsIncluded(
                        relativePath,
                        task.IncludedRelativePaths,
                        task.ExcludedRelativePaths);

                    // Remote listings are unfiltered, so selection and exclusions are applied
                    // here; the filter expects backslash separators.
                    if (!isSelected || pathFilter.IsExcluded(relativePath.Replace('/', '\\'), false))
                    {
                        continue;
                    }

                    processedRemoteRelativePaths.Add(relativePath);
                    string remoteFullPath = remoteBasePath + "/" + relativePath;
                    string localFullPath = Path.Combine(task.SourceLocalPath, relativePath.Replace('/', Path.DirectorySeparatorChar));

                    long remoteSize = remoteItem.Size;
                    // A Modified of DateTime.MinValue means the server gave no date, which is
                    // recorded as null.
                    DateTime? remoteModified = remoteItem.Modified != DateTime.MinValue 
                        ? remoteItem.Modified.ToUniversalTime() 
                        : null;

                    if (localFiles.TryGetValue(relativePath, out var localFileInfo))
                    {
                        long localSize = localFileInfo.Length;
                        DateTime localModified = localFileInfo.LastWriteTimeUtc;

                        bool sizeMatch = localSize == remoteSize;
                        // && binds tighter than ||, so SizeOnly makes dates always match;
                        // otherwise a missing remote date never matches. Example: tolerance 2 s,
                        // local 10:00:03 and remote 10:00:02 differ by 1 s, which counts as a
                        // match.
                        bool dateMatch = task.ComparisonStrategy == FtpComparisonStrategy.SizeOnly || remoteModified.HasValue &&
                                          Math.Abs((localModified - remoteModified.Value).TotalSeconds) <= task.TimestampToleranceSeconds;

                        // A stored checksum verdict overrides size and date; equal sizes and dates
                        // with a false verdict still propose an update, and a true verdict keeps
                        // the file despite a date gap.
                        if (sameContent.TryGetValue(relativePath, out var same) ? same : sizeMatch && dateMatch)
                        {
                            checklist.Add(new FtpChecklistItem
                            {
                                RelativePath = relativePath,
                                LocalFullPath = localFullPath,
                                RemoteFullPath = remoteFullPath,
                                ProposedAction = FtpPlannedAction.Keep,
                                StatusReason = "Arquivo idêntico (tamanho e data conferem)",
                                FileSizeBytes = remoteSize,
                                LocalModifiedTime = localModified,
                                RemoteModifiedTime = remoteModified,
                                IsSelected = false
                            });
                        }
                        else
                        {
                            // Reason precedence: checksum verdict first, then size alone, then
                            // date alone, otherwise both differ.
                            string reason = sameContent.ContainsKey(relativePath) ? "Conteúdo diferente (checksum)" :
                                            !sizeMatch && dateMatch ? $"Tamanho diferente (Local: {FormatBytes(localSize)}, Remoto: {FormatBytes(remoteSize)})" :
                                            sizeMatch && !dateMatch ? $"Data diferente (Local: {localModified:g}, Remoto: {remoteModified:g})" :
                                            "Tamanho e data diferentes";

                            checklist.Add(new FtpChecklistItem
                            {
                                RelativePath = relativePath,
                                LocalFullPath = localFullPath,
                                RemoteFullPath = remoteFullPath,
                                ProposedAction = FtpPlannedAction.UpdateLocal,
                                StatusReason = reason,
                                FileSizeBytes = remoteSize,
                                LocalModifiedTime = localModified,
                                RemoteModifiedTime = remoteModified,
                                IsSelected = true
                            });
                        }
                    }
                    else
                    {
                        // A remote file with no local counterpart; LocalModifiedTime
                        // DateTime.MinValue marks that no local copy exists.
                        checklist.Add(new FtpChecklistItem
                        {
                            RelativePath = relativePath,
                            LocalFullPath = localFullPath,
                            RemoteFullPath = remoteFullPath,
                            ProposedAction = FtpPlannedAction.DownloadNew,
                            StatusReason = "Novo arquivo remoto (não existe localmente)",
                            FileSizeBytes = remoteSize,
                            LocalModifiedTime = DateTime.MinValue,
                            RemoteModifiedTime = remoteModified,
                            IsSelected = true
                        });
                    }
                }

                statusProgress?.Report($"Comparação de download concluída: {checklist.Count} itens analisados.");
                
                // New downloads come first, then local updates, then kept files, each group sorted
                // by path case-insensitively.
                return checklist
                    .OrderBy(static i => i.ProposedAction switch
                    {
                        FtpPlannedAction.DownloadNew => 1,
                        FtpPlannedAction.UpdateLocal => 2,
                        _ => 3,
                    })
                    .ThenBy(static i => i.RelativePath, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }

            // --- Itens Locais (Lógica de Upload / Push / Mirror) ---
            foreach (var kvp in localFiles)
            {
                // Cancellation is checked per file only during comparison; local files already
                // passed selection and exclusion during the scan, so they are not filtered again.
                ct.ThrowIfCancellationRequested();
                string relativePath = kvp.Key;
                var localFileInfo = kvp.Value;
                string localFullPath = localFileInfo.FullName;
                string remoteFullPath = remoteBasePath + "/" + relativePath;

                // Marking the path as processed keeps the mirror pass from treating this remote
                // file as an orphan.
                if (remoteFiles.TryGetValue(relativePath, out var remoteItem))
                {
                    processedRemoteRelativePaths.Add(relativePath);
                    // Arquivo já existe no servidor! Comparar tamanho e data local vs remoto
                    long localSize = localFileInfo.Length;
                    long remoteSize = remoteItem.Size;
                    DateTime localModified = localFileInfo.LastWriteTimeUtc;
                    DateTime? remoteModified = remoteItem.Modified != DateTime.MinValue ? remoteItem.Modified.ToUniversalTime() : null;

                    bool isSizeMatch = localSize == remoteSize;
                    bool isDateMatch = task.ComparisonStrategy == FtpComparisonStrategy.SizeOnly ||
                                       remoteModified.HasValue && Math.Abs((localModified - remoteModified.Value).TotalSeconds) <= task.TimestampToleranceSeconds;

                    // CopyNewOnly keeps any existing remote file whatever its size, date or
                    // checksum.
                    if (task.Method == FtpSyncMethod.CopyNewOnly)
                    {
                        // No método de cópia pura, arquivos já existentes são pulados
                        checklist.Add(new FtpChecklistItem
                        {
                            RelativePath = relativePath,
                            LocalFullPath = localFullPath,
                            RemoteFullPath = remoteFullPath,
                            ProposedAction = FtpPlannedAction.Keep,
                            StatusReason = "Arquivo já existe no destino (método: Copiar somente novos)",
                            FileSizeBytes = localSize,
                            LocalModifiedTime = localModified,
                            RemoteModifiedTime = remoteModified,
                            IsSelected = false
                        });
                    }
                    else if (sameContent.TryGetValue(relativePath, out var same) ? same : isSizeMatch && isDateMatch)
                    {
                        // Arquivos idênticos! Por padrão, NÃO devem ser selecionados para evitar tráfego e sobrescrita redundante
                        checklist.Add(new FtpChecklistItem
                        {
                            RelativePath = relativePath,
                            LocalFullPath = localFullPath,
                            RemoteFullPath = remoteFullPath,
                            ProposedAction = FtpPlannedAction.Keep,
                            StatusReason = "Arquivo idêntico (tamanho e data conferem)",
                            FileSizeBytes = localSize,
                            LocalModifiedTime = localModified,
                            RemoteModifiedTime = remoteModified,
                            IsSelected = false
                        });
                    }
                    else
                    {
                        // Arquivos diferentes (precisa de Overwrite / Sobrescrever!)
                        string diffReason = sameContent.ContainsKey(relativePath) ? "Conteúdo diferente (checksum)" :
                                           !isSizeMatch && isDateMatch ? $"Tamanho diferente (Local: {FormatBytes(localSize)}, Remoto: {FormatBytes(remoteSize)})" :
                                           isSizeMatch && !isDateMatch ? $"Data diferente (Local: {localModified:g}, Remoto: {remoteModified:g})" :
                                           "Tamanho e data diferentes";

                        // In the upload branch only updates and new uploads start selected;
                        // deletions and kept files start unselected.
                        checklist.Add(new FtpChecklistItem
                        {
                            RelativePath = relativePath,
                            LocalFullPath = localFullPath,
                            RemoteFullPath = remoteFullPath,
                            ProposedAction = FtpPlannedAction.UpdateExisting,
                            StatusReason = diffReason,
                            FileSizeBytes = localSize,
                            LocalModifiedTime = localModified,
                            RemoteModifiedTime = remoteModified,
                            IsSelected = true // Pré-checado para atualização automática
                        });
                    }
                }
                else
                {
                    // Arquivo novo (não existe no servidor)
                    checklist.Add(new FtpChecklistItem
                    {
                        RelativePath = relativePath,
                        LocalFullPath = localFullPath,
                        RemoteFullPath = remoteFullPath,
                        ProposedAction = FtpPlannedAction.UploadNew,
                        StatusReason = "Novo arquivo local (não existe no destino)",
                        FileSizeBytes = localFileInfo.Length,
                        LocalModifiedTime = localFileInfo.LastWriteTimeUtc,
                        RemoteModifiedTime = null,
                        IsSelected = true // Novidade pré-checada
                    });
                }
            }

            // --- Itens Remotos Órfãos (Para Sincronização Espelhada) ---
            if (task.Method == FtpSyncMethod.MirrorSource)
            {
                // Orphans are remote files never paired with a local file that still fall inside
                // the task's selection and exclusions; remote files outside the selection get no
                // checklist item at all.
                foreach (var kvp in remoteFiles)
                {
                    if (!processedRemoteRelativePaths.Contains(kvp.Key) &&
                        FtpSelectionRules.IsIncluded(
                            kvp.Key,
                            task.IncludedRelativePaths,
                            task.ExcludedRelativePaths) &&
                        !pathFilter.IsExcluded(kvp.Key.Replace('/', '\\'), false))
                    {
                        string remoteFullPath = remoteBasePath + "/" + kvp.Key;

                        // With deletions prohibited, orphans appear only as unselected Keep items,
                        // so the percentage guard below finds nothing to block.
                        if (task.ProhibitRemoteDeletions)
                        {
                            // Bloqueia exclusão de arquivo órfão
                            checklist.Add(new FtpChecklistItem
                            {
                                RelativePath = kvp.Key,
                                LocalFullPath = string.Empty,
                                RemoteFullPath = remoteFullPath,
                                ProposedAction = FtpPlannedAction.Keep, // Pulado
                                StatusReason = "Arquivo órfão no servidor (exclusão remota BLOQUEADA por segurança)",
                                FileSizeBytes = kvp.Value.Size,
                                LocalModifiedTime = DateTime.MinValue,
                                RemoteModifiedTime = kvp.Value.Modified != DateTime.MinValue ? kvp.Value.Modified.ToUniversalTime() : null,
                                IsSelected = false // Desmarcado por padrão por segurança
                            });
                        }
                        else
                        {
                            // Exclusão remota habilitada (Espelhamento)
                            checklist.Add(new FtpChecklistItem
                            {
                                RelativePath = kvp.Key,
                                LocalFullPath = string.Empty,
                                RemoteFullPath = remoteFullPath,
                                ProposedAction = FtpPlannedAction.DeleteRemote,
                                StatusReason = "Arquivo órfão no servidor (espelhamento)",
                                FileSizeBytes = kvp.Value.Size,
                                LocalModifiedTime = DateTime.MinValue,
                                RemoteModifiedTime = kvp.Value.Modified != DateTime.MinValue ? kvp.Value.Modified.ToUniversalTime() : null,
                                IsSelected = false // Exclusão remota deve ser desmarcada por padrão para proteger dados!
                            });
                        }
                    }
                }

                // Acima da fração máxima de arquivos remotos, nenhuma exclusão é proposta.
                var deletions = checklist.Where(static i => i.ProposedAction == FtpPlannedAction.DeleteRemote).ToList();
                // MaxRemoteDeletePercentage is a fraction of all listed remote files, selected or
                // not, and zero or less disables the guard. Example: 0.1 with 50 remote files
                // allows 5; 6 proposed deletions turn all 6 into Keep, not only the excess.
                if (task.MaxRemoteDeletePercentage > 0 && deletions.Count > task.MaxRemoteDeletePercentage * remoteFiles.Count)
                {
                    foreach (var item in deletions)
                    {
                        item.ProposedAction = FtpPlannedAction.Keep;
                        item.StatusReason = $"Arquivo órfão no servidor (exclusão remota BLOQUEADA: {deletions.Count} de {remoteFiles.Count} arquivos excede o limite de {task.MaxRemoteDeletePercentage:P0})";
                    }
                }
            }

            // The final order is new uploads, updates, deletions, then everything kept, each group
            // sorted by path case-insensitively.
            statusProgress?.Report($"Comparação concluída: {checklist.Count} itens analisados.");
            
            // Ordenar: Copies/Overwrites/Deletes no topo (mais relevantes), Skips no final
            return checklist.OrderBy(static i => i.ProposedAction switch
                {
                    FtpPlannedAction.UploadNew => 1,
                    FtpPlannedAction.UpdateExisting => 2,
                    FtpPlannedAction.DeleteRemote => 3,
                    _ => 4,
                })
                .ThenBy(static i => i.RelativePath, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Varre recursivamente os diretórios locais, aplicando filtros de inclusão e exclusão,
        /// e retorna um dicionário mapeando o caminho relativo para as informações do arquivo (FileInfo).
        /// </summary>
        public static Dictionary<string, FileInfo> ScanLocalFiles(
            string rootDir,
            IReadOnlyList<string> includedPaths,
            IReadOnlyList<string> excludedPaths,
            PathFilter filter)
        {
            // Keys are relative paths with '/' separators, compared case-insensitively; a file
            // reached through overlapping selections is stored once, the last write winning.
            var result = new Dictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);

            foreach (var includedPath in includedPaths)
            {
                var normalizedSelection = FtpSelectionRules.Normalize(includedPath);
                // Entries that normalize to empty are ignored.
                if (normalizedSelection.Length == 0) continue;

                // The selection is resolved against the root and kept only if it lies strictly
                // under it; the appended separator stops "C:\data2" passing for root "C:\data",
                // and an entry escaping with ".." is skipped.
                string fullSelectedPath = Path.GetFullPath(Path.Combine(rootDir, normalizedSelection.Replace('/', Path.DirectorySeparatorChar)));
                if (!fullSelectedPath.StartsWith(Path.GetFullPath(rootDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // A selection naming neither an existing file nor an existing folder contributes
                // nothing.
                if (File.Exists(fullSelectedPath))
                {
                    // É um arquivo individual selecionado
                    if (!filter.IsExcluded(normalizedSelection.Replace('/', '\\'), false) &&
                        FtpSelectionRules.IsIncluded(normalizedSelection, includedPaths, excludedPaths))
                    {
                        // A directly selected file still goes through the exclusion filter and
                        // IsIncluded, so an exclusion wins over the selection.
                        result[normalizedSelection] = new FileInfo(fullSelectedPath);
                    }
                }
                else if (Directory.Exists(fullSelectedPath))
                {
                    // É um diretório selecionado. Varredura recursiva.
                    ScanDirectoryRecursive(rootDir, fullSelectedPath, includedPaths, excludedPaths, filter, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds qualifying files from currentDir and then descends depth-first into subfolders;
        /// keys are relative to rootDir, not currentDir, so they match the keys ScanLocalFiles
        /// builds for single files.
        /// </summary>
        private static void ScanDirectoryRecursive(
            string rootDir,
            string currentDir,
            IReadOnlyList<string> includedPaths,
            IReadOnlyList<string> excludedPaths,
            PathFilter filter,
            Dictionary<string, FileInfo> result)
        {
            var dirInfo = new DirectoryInfo(currentDir);

            // Avaliar arquivos no diretório atual
            var files = dirInfo.GetFiles();
            foreach (var file in files)
            {
                // Example: root "C:\src" and file "C:\src\css\a.css" give the key "css/a.css".
                string relativePath = Path.GetRelativePath(rootDir, file.FullName).Replace('\\', '/');
                
                if (!filter.IsExcluded(relativePath.Replace('/', '\\'), false) &&
                    FtpSelectionRules.IsIncluded(relativePath, includedPaths, excludedPaths))
                {
                    result[relativePath] = file;
                }
            }

            // Avaliar diretórios filhos recursivamente
            var subDirs = dirInfo.GetDirectories();
            foreach (var subDir in subDirs)
            {
                // Folders are checked with isDirectory true so folder patterns can exclude them,
                // and MayContainIncluded prunes branches that can hold no selected path.
                string relativeDirPath = Path.GetRelativePath(rootDir, subDir.FullName).Replace('\\', '/');
                
                // Se o diretório não for excluído e contiver ou for contido por um caminho incluído
                if (!filter.IsExcluded(relativeDirPath.Replace('/', '\\'), isDirectory: true) &&
                    FtpSelectionRules.MayContainIncluded(relativeDirPath, includedPaths, excludedPaths))
                {
                    ScanDirectoryRecursive(rootDir, subDir.FullName, includedPaths, excludedPaths, filter, result);
                }
            }
        }

        /// <summary>
        /// Converts backslashes, trims whitespace, forces a leading slash and drops trailing ones.
        /// Example: "site\www/" becomes "/site/www".
        /// </summary>
        private static string NormalizeFtpPath(string path)
        {
            string normalized = path.Replace('\\', '/').Trim();
            if (!normalized.StartsWith('/'))
            {
                normalized = "/" + normalized;
            }
            return normalized.TrimEnd('/');
        }

        private static string GetRelativeRemotePath(string baseRemotePath, string fullRemotePath)
        {
            string baseNormalized = NormalizeFtpPath(baseRemotePath);
            string fullNormalized = NormalizeFtpPath(fullRemotePath);

            // Example: base "/site" and "/site/css/a.css" give "css/a.css"; a path that does not
            // start with the base comes back whole, minus its leading slash.
            if (fullNormalized.StartsWith(baseNormalized, StringComparison.OrdinalIgnoreCase))
            {
                return fullNormalized.Substring(baseNormalized.Length).TrimStart('/');
            }

            return fullNormalized.TrimStart('/');
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the TB unit is reached. Example: 1536
        /// gives "1.5 KB" and 5 gives "5 B".
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            string[] suffix = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            double dblSByte = bytes;
            for (; dblSByte >= 1024 && i < suffix.Length - 1; i++)
            {
                dblSByte /= 1024;
            }
            return $"{dblSByte:0.##} {suffix[i]}";
        }
    }
}
