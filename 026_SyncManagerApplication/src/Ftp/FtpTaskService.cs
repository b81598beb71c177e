/*
 * Application service for FTP sync tasks. Get, list and delete pass straight to the task
 * repository, and SaveAsync first enforces the required fields. A sync runs in two calls that
 * share the FtpChecklistItem type: GenerateChecklistAsync hands the comparison engine's checklist
 * to the caller, and the caller passes the approved items back to ExecuteSyncAsync. Both calls
 * load the task from the repository and then its connection profile, so a stale or deleted id
 * fails before any engine runs. ExecuteSyncAsync applies the task's remote-deletion ban to the
 * items before the transfer engine receives them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Application.Ftp;

public interface IFtpTaskService
{
    Task<IReadOnlyList<FtpSyncTask>> GetAllAsync(CancellationToken ct = default);
    Task<FtpSyncTask?> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task SaveAsync(FtpSyncTask task, CancellationToken ct = default);
    Task DeleteAsync(Guid id, CancellationToken ct = default);
    Task<IReadOnlyList<FtpChecklistItem>> GenerateChecklistAsync(
        Guid taskId,
        IProgress<string>? statusProgress = null,
        CancellationToken ct = default);
    Task<FtpExecutionHistoryEntry> ExecuteSyncAsync(
        Guid taskId,
        IReadOnlyList<FtpChecklistItem> approvedItems,
        IProgress<FtpTransferProgressInfo>? progress = null,
        IProgress<FtpProtocolLogEntry>? logProgress = null,
        CancellationToken ct = default);
}

public sealed class FtpTaskService : IFtpTaskService
{
    private readonly IFtpTaskRepository _taskRepository;
    private readonly IFtpConnectionRepository _connectionRepository;
    private readonly IFtpComparisonEngine _comparisonEngine;
    private readonly IFtpTransferEngine _transferEngine;

    public FtpTaskService(
        IFtpTaskRepository taskRepository,
        IFtpConnectionRepository connectionRepository,
        IFtpComparisonEngine comparisonEngine,
        IFtpTransferEngine transferEngine)
    {
        _taskRepository = taskRepository;
        _connectionRepository = connectionRepository;
        _comparisonEngine = comparisonEngine;
        _transferEngine = transferEngine;
    }

    public async Task<IReadOnlyList<FtpSyncTask>> GetAllAsync(CancellationToken ct = default)
    {
        return await _taskRepository.GetAllAsync(ct);
    }

    public async Task<FtpSyncTask?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        return await _taskRepository.GetByIdAsync(id, ct);
    }

    public async Task SaveAsync(FtpSyncTask task, CancellationToken ct = default)
    {
        // Checks run in order and the first failure throws ArgumentException naming the task
        // parameter, so nothing is saved. Whitespace-only values count as missing.
        if (string.IsNullOrWhiteSpace(task.Name))
        {
            throw new ArgumentException("O nome da tarefa é obrigatório.", nameof(task));
        }

        // Only the empty Guid is rejected here; whether the profile exists is checked later, when
        // a checklist or sync loads it.
        if (task.ConnectionProfileId == Guid.Empty)
        {
            throw new ArgumentException("Um perfil de conexão FTP válido deve ser selecionado.", nameof(task));
        }

        if (string.IsNullOrWhiteSpace(task.SourceLocalPath))
        {
            throw new ArgumentException("O diretório local de origem é obrigatório.", nameof(task));
        }

        if (string.IsNullOrWhiteSpace(task.TargetRemotePath))
        {
            throw new ArgumentException("O diretório remoto de destino é obrigatório.", nameof(task));
        }

        await _taskRepository.SaveAsync(task, ct);
    }

    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        await _taskRepository.DeleteAsync(id, ct);
    }

    public async Task<IReadOnlyList<FtpChecklistItem>> GenerateChecklistAsync(
        Guid taskId,
        IProgress<string>? statusProgress = null,
        CancellationToken ct = default)
    {
        // The task must be loaded first because the profile id comes from it; a missing task or
        // profile throws InvalidOperationException rather than yielding an empty checklist.
        var task = await _taskRepository.GetByIdAsync(taskId, ct) ?? throw new InvalidOperationException($"Tarefa de sincronização com ID '{taskId}' não encontrada.");
        var profile = await _connectionRepository.GetByIdAsync(task.ConnectionProfileId, ct) ?? throw new InvalidOperationException($"Perfil de conexão FTP com ID '{task.ConnectionProfileId}' não encontrado.");

        return await _comparisonEngine.CompareAsync(task, profile, statusProgress, ct);
    }

    public async Task<FtpExecutionHistoryEntry> ExecuteSyncAsync(
        Guid taskId,
        IReadOnlyList<FtpChecklistItem> approvedItems,
        IProgress<FtpTransferProgressInfo>? progress = null,
        IProgress<FtpProtocolLogEntry>? logProgress = null,
        CancellationToken ct = default)
    {
        // Task and profile are re-read from the repository instead of taken from the caller, so
        // the stored ProhibitRemoteDeletions value is the one applied below.
        var task = await _taskRepository.GetByIdAsync(taskId, ct) ?? throw new InvalidOperationException($"Tarefa de sincronização com ID '{taskId}' não encontrada.");
        var profile = await _connectionRepository.GetByIdAsync(task.ConnectionProfileId, ct) ?? throw new InvalidOperationException($"Perfil de conexão FTP com ID '{task.ConnectionProfileId}' não encontrado.");

        // When remote deletions are prohibited for the task,
        // un-select all DeleteRemote actions from the approved checklist.
        if (task.ProhibitRemoteDeletions)
        {
            // The loop sets IsSelected on the caller's own item objects, so the change is visible
            // to the caller after the call. The list is not filtered: deselected items are still
            // passed on, and items with other actions keep their selection unchanged.
            foreach (var item in approvedItems)
            {
                if (item.ProposedAction == FtpPlannedAction.DeleteRemote)
                {
                    item.IsSelected = false;
                }
            }
        }

        // The engine's history entry is returned as-is; this method stores nothing itself.
        return await _transferEngine.ExecuteTransferAsync(task, profile, approvedItems, progress, logProgress, ct);
    }
}
