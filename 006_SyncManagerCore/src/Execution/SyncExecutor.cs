/*
 * Applies an already compared sync plan to the file system in a fixed order. Roots are revalidated
 * first, then directories are created, copies and updates run in parallel stage by stage, then
 * file deletes run, and finally directory deletes run deepest first. Every operation passes
 * through RunOneAsync, which retries transient errors, turns exceptions into an OperationResult
 * outcome, records it in the shared Run state and, after a failure, either aborts or rechecks the
 * roots. Before any copy, overwrite or delete, the item on disk is compared with the size and
 * timestamp snapshot from the comparison, and a mismatch becomes a warning instead of a change.
 * Finish turns the collected results into an ExecutionResult and a summary log line.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Core.Paths;

namespace SyncManager.Core.Execution;

/// <summary>
/// Aplica um <see cref="SyncPlan"/> já montado e comparado. Nunca recalcula a comparação
/// nem refaz conflitos: cada operação é executada exatamente como está na lista.
/// O erro de uma operação não interrompe a execução inteira (a não ser que seja erro
/// grave de disco cheio ou perda de conectividade, que abortam com clareza).
/// </summary>
public sealed class SyncExecutor : ISyncExecutor
{
    // Códigos Win32 de disco cheio.
    private const int ErrorDiskFull = 112; // ERROR_DISK_FULL
    /// <summary>
    /// Both disk-full codes are matched against the low 16 bits of an IOException's HResult in
    /// RunOneAsync, and either one aborts the whole run instead of failing a single operation.
    /// </summary>
    private const int ErrorHandleDiskFull = 39; // ERROR_HANDLE_DISK_FULL

    private readonly IFileSystem _fs;
    private readonly ILogService _log;
    private readonly TimeProvider _time;
    private readonly SafeFileCopier _copier;

    public SyncExecutor(IFileSystem fs, ILogService log, TimeProvider time)
    {
        _fs = fs;
        _log = log;
        _time = time;
        // The copier uses the same injected file system, so copies, backups and existence checks
        // all go through one IFileSystem.
        _copier = new SafeFileCopier(fs);
    }

    /// <summary>
    /// Every path returns a result. A blocked plan, an unusable root or a cancellation during the
    /// root checks gives a forced status with nothing executed; otherwise the executable operations
    /// are attempted and Finish derives the status from their outcomes.
    /// </summary>
    public async Task<ExecutionResult> ExecuteAsync(SyncPlan plan, SyncProfile profile,
        IProgress<ExecutionProgress>? progress, CancellationToken ct)
    {
        // The start time comes from the injected TimeProvider, while Run starts its own stopwatch
        // for throughput and report throttling.
        var run = new Run(plan, profile, progress, _time.GetUtcNow());
        _log.Info("PROFILE START", $"{profile.Name} | {plan.Method} | {plan.SourceRoot} → {plan.TargetRoot}");

        // A blocked plan fails before any root check, and Finish then counts every executable
        // operation as not executed.
        if (plan.IsBlocked)
        {
            return Finish(run, ExecutionStatus.Failed, plan.BlockedReason, ct);
        }

        // Non-executable operations stay in the plan and still count in FilesCompared, but they
        // are never run.
        var executable = plan.Operations.Where(o => o.IsExecutable).ToList();

        // Revalida as duas raízes antes de começar; se uma sumiu, falha sem tocar nada.
        try
        {
            // Write access on the source is demanded only if at least one executable operation
            // writes there; otherwise a read-only source passes.
            var needSourceWrite = executable.Any(o => o.WritesSource);
            var src = await _fs.CheckRootAsync(plan.SourceRoot, needSourceWrite, ct);

            if (!src.IsUsable(needSourceWrite))
            {
                return Finish(run, ExecutionStatus.Failed,
                    $"Source indisponível{(needSourceWrite ? " ou sem permissão de escrita" : "")}: {src.Error ?? plan.SourceRoot}. Nada foi alterado.", ct);
            }

            // The target is always checked for write access, whatever the operations are.
            var dst = await _fs.CheckRootAsync(plan.TargetRoot, requireWrite: true, ct);

            if (!dst.IsUsable(requireWrite: true))
            {
                return Finish(run, ExecutionStatus.Failed,
                    "Target indisponível ou sem permissão de escrita: " + (dst.Error ?? plan.TargetRoot) + ". Nada foi alterado.", ct);
            }
        }
        catch (OperationCanceledException)
        {
            // Returns before TotalOps is set, so no progress totals exist for this run.
            return Finish(run, ExecutionStatus.Cancelled, "Cancelado antes de iniciar.", ct);
        }

        // These totals feed progress reports only. Bytes are summed from Copy and Update
        // operations, since the other types transfer nothing.
        run.TotalOps = executable.Count;
        run.TotalBytes = executable.Where(o => o.Type is SyncOperationType.Copy or SyncOperationType.Update).Sum(o => o.Bytes);

        // Ordens: pastas em ordem asc; transferências paralelas por estágio (pais antes de filhos);
        // outras remoções pai→filho (asc); pastas mais profundas primeiro, e só se ficaram vazias.
        var compare = StringComparer.OrdinalIgnoreCase;
        // An ascending ordinal sort puts a parent such as "a" before "a/b", because a prefix sorts
        // first, so each folder exists before its children are created.
        var createDirs = executable.Where(o => o.Type == SyncOperationType.CreateDirectory).OrderBy(o => o.RelativePath, compare);
        var transfers = executable.Where(o => o.Type is SyncOperationType.Copy or SyncOperationType.Update).ToList();
        var deletes = executable.Where(o => o.Type == SyncOperationType.Delete).OrderBy(o => o.RelativePath, compare);
        // The deepest paths go first, so "a/b" (depth 2) is removed before "a" (depth 1), which
        // gives the parent a chance to be empty when its turn comes.
        var deleteDirs = executable.Where(o => o.Type == SyncOperationType.DeleteDirectory)
            .OrderByDescending(o => PathUtil.Depth(o.RelativePath)).ThenBy(o => o.RelativePath, compare);

        try
        {
            // Folders are created before any transfer, so copies into new folders find their
            // parent in place.
            await RunSequentialAsync(run, createDirs, ct);

            // Stages run in ascending key order, and each stage is fully awaited before the next
            // one starts.
            foreach (var stage in transfers.GroupBy(o => o.Stage).OrderBy(g => g.Key))
            {
                // Run.Token combines the caller's token with the abort token, so after a cancel or
                // an abort no further stage starts.
                if (run.Token(ct).IsCancellationRequested) break;
                await RunParallelAsync(run, stage.ToList(), ct);
            }

            // Deletes run after all transfers, and directory deletes run last, after the files
            // inside them are gone.
            await RunSequentialAsync(run, deletes, ct);
            await RunSequentialAsync(run, deleteDirs, ct);
        }
        catch (OperationCanceledException)
        {
            // cancelado; os resultados parciais seguem abaixo.
        }

        // Forced, so the final counters are reported even when the last throttled report was under
        // 100 ms ago.
        run.Report(force: true);

        // With no forced status, Finish derives the status from the recorded results, the abort
        // reason and the caller's token.
        return Finish(run, forced: null, message: null, ct);
    }

    /// <summary>
    /// Stops at the first sign of cancellation or abort. The remaining operations are never
    /// recorded, so Finish counts them as not executed.
    /// </summary>
    private async Task RunSequentialAsync(Run run, IEnumerable<SyncOperation> ops, CancellationToken ct)
    {
        foreach (var op in ops)
        {
            if (run.Token(ct).IsCancellationRequested) break;
            await RunOneAsync(run, op, ct);
        }
    }

    private async Task RunParallelAsync(Run run, IReadOnlyList<SyncOperation> ops, CancellationToken ct)
    {
        if (ops.Count == 0) return;

        // Giving Parallel the combined token stops new items from being scheduled after an abort;
        // the resulting OperationCanceledException reaches the catch in ExecuteAsync.
        var parallel = new ParallelOptions { MaxDegreeOfParallelism = run.MaxParallel, CancellationToken = run.Token(ct) };
        await Parallel.ForEachAsync(ops, parallel, async (op, _) =>
        {
            // Passa o token do usuário; RunOneAsync o combina com o de abortar.
            await RunOneAsync(run, op, ct);
        });
    }

    /// <summary>
    /// Operation errors never leave this method: each exception type is mapped to an outcome,
    /// recorded and logged, and only then does failure handling run.
    /// </summary>
    private async Task RunOneAsync(Run run, SyncOperation op, CancellationToken ct)
    {
        var token = run.Token(ct);
        if (token.IsCancellationRequested) return;

        // With parallel workers this holds whichever operation set it last, so progress shows one
        // recent file, not every active one.
        run.CurrentFile = op.RelativePath;
        run.Report(false);

        OperationResult result;

        try
        {
            result = await ExecuteWithRetryAsync(run, op, token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            // Only a cancellation that came from the combined token counts as Cancelled; any other
            // OperationCanceledException falls through to the generic catch as Failed.
            result = new OperationResult(op, OperationOutcome.Cancelled, "Cancelado", 0);
        }
        catch (SourceChangedException ex)
        {
            // A changed source is treated as a warning, not a failure, so it never triggers
            // HandleFailureAsync.
            result = new OperationResult(op, OperationOutcome.Warning, ex.Message + " Execute Comparar novamente.", 0);
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // Both exception types derive from IOException, so this catch has to come before the
            // IOException catch to produce a warning instead of a failure.
            result = new OperationResult(op, OperationOutcome.Warning, "Item desapareceu durante a execução.", 0);
        }
        catch (UnauthorizedAccessException ex)
        {
            result = new OperationResult(op, OperationOutcome.Failed, "Acesso negado: " + ex.Message, 0);
        }
        catch (PathTooLongException ex)
        {
            // PathTooLongException is also an IOException, which is why it is caught here, ahead
            // of the generic IOException branch.
            result = new OperationResult(op, OperationOutcome.Failed, "Caminho longo demais: " + ex.Message, 0);
        }
        catch (IOException ex)
        {
            // The low word of an HRESULT that wraps a Win32 error is the Win32 code, e.g.
            // 0x80070070 & 0xFFFF = 0x70 = 112, which is disk full.
            var code = ex.HResult & 0xFFFF;
            if (code is ErrorHandleDiskFull or ErrorDiskFull)
            {
                result = new OperationResult(op, OperationOutcome.Failed, "Disco cheio no destino.", 0);
                // Abort cancels the shared token, so the other parallel workers stop too instead
                // of each failing on the same full disk.
                run.Abort("Disco cheio no destino.");
            }
            else if (code is 32 or 33)
            {
                // Codes 32 and 33 are reported as the file being in use or locked; the operation
                // fails but the run goes on.
                result = new OperationResult(op, OperationOutcome.Failed, "Arquivo em uso/bloqueado por outro processo.", 0);
            }
            else
            {
                result = new OperationResult(op, OperationOutcome.Failed, ex.Message, 0);
            }
        }
        catch (Exception ex)
        {
            result = new OperationResult(op, OperationOutcome.Failed, ex.GetType().Name + ": " + ex.Message, 0);
        }

        // The result is recorded before logging and reporting, so the completed count in the
        // report already includes it.
        run.Record(result);
        LogResult(result);
        run.Report(false);

        // Only failures start failure handling; warnings, skips and cancellations never do, and
        // neither does a failure once the run is already aborted.
        if (result.Outcome == OperationOutcome.Failed && !run.IsAborted)
        {
            await HandleFailureAsync(run, ct);
        }
    }

    /// <summary>Tenta de novo se o erro for transitório.</summary>
    private async Task<OperationResult> ExecuteWithRetryAsync(Run run, SyncOperation op, CancellationToken token)
    {
        // Attempt 0 is the first try. With TransientRetryCount = 2 and a delay of 500 ms there are
        // up to three tries, with waits of 500 and then 1000 ms. Once retries run out or an error
        // is not transient, the filter lets the exception reach RunOneAsync.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return await ExecuteOperationAsync(run, op, token);
            }
            catch (Exception ex) when (attempt < run.Profile.TransientRetryCount
                                       && TransientErrors.IsTransient(ex)
                                       && !token.IsCancellationRequested)
            {
                _log.Warning("RETRY", $"{op.RelativePath} | tentativa {attempt + 2} de {run.Profile.TransientRetryCount + 1} | {ex.Message}");
                // The wait grows linearly with the attempt number and can be cancelled; a cancel
                // here surfaces in RunOneAsync as a Cancelled outcome.
                await Task.Delay(run.Profile.TransientRetryDelayMs * (attempt + 1), token);
            }
        }
    }

    /// <summary>
    /// Após uma falha: se a opção "continuar" está ativa, só re-checa as raízes (ficando barato e serializado);
    /// se está desativada, aborta o resto com clareza em vez de encadear falhas silenciosas.
    /// </summary>
    private async Task HandleFailureAsync(Run run, CancellationToken ct)
    {
        // With ContinueOnError off, the first failed operation ends the run and all remaining work
        // is cancelled.
        if (!run.Profile.ContinueOnError)
        {
            run.Abort("Interrompido após erro (\"continuar em caso de erro\" está desativado).");
            return;
        }

        // The gate lets one worker at a time recheck the roots. It waits without a token, so the
        // Release in finally is always paired with an acquired slot.
        await run.RootCheckGate.WaitAsync(CancellationToken.None);

        try
        {
            // Another worker may have aborted while this one waited, so a second check would be
            // pointless.
            if (run.IsAborted) return;

            // Only availability is rechecked here, with no write requirement, even on a source
            // that operations write to.
            var src = await SafeCheckAsync(run.Plan.SourceRoot, write: false);
            var dst = await SafeCheckAsync(run.Plan.TargetRoot, write: false);

            if (!src.IsUsable(false))
            {
                run.Abort("Source ficou indisponível durante a execução.");
            }
            else if (!dst.IsUsable(false))
            {
                run.Abort("Target ficou indisponível durante a execução.");
            }
        }
        finally
        {
            run.RootCheckGate.Release();
        }
    }

    private async Task<RootStatus> SafeCheckAsync(string root, bool write)
    {
        // Any exception from the root check becomes a status with all three flags false and the
        // exception message, so HandleFailureAsync cannot throw from here.
        try { return await _fs.CheckRootAsync(root, write, CancellationToken.None); }
        catch (Exception ex) { return new RootStatus(false, false, false, ex.Message); }
    }

    /// <summary>Snapshot do item do mesmo lado (<paramref name="side"/>) da operação.</summary>
    private static (long? Size, DateTime? Modified) Snapshot(ComparisonItem i, FileSide side)
        => side == FileSide.Source
            ? (i.SourceSize, i.SourceModified)
            : (i.TargetSize, i.TargetModified);

    /// <summary>
    /// Dispatches on the operation type. CreateDirectory does no snapshot check, and any type not
    /// listed is recorded as Skipped.
    /// </summary>
    private async Task<OperationResult> ExecuteOperationAsync(Run run, SyncOperation op, CancellationToken ct)
    {
        switch (op.Type)
        {
            case SyncOperationType.CreateDirectory:
                _fs.CreateDirectory(op.TargetPath);
                return new OperationResult(op, OperationOutcome.Succeeded, null, 0);

            case SyncOperationType.Copy:
            case SyncOperationType.Update:
                return await TransferAsync(run, op, ct);

            case SyncOperationType.Delete:
                return Delete(run, op);

            case SyncOperationType.DeleteDirectory:
                return DeleteDirectory(op);

            default:
                return new OperationResult(op, OperationOutcome.Skipped, "Sem ação", 0);
        }
    }

    /// <summary>
    /// All the guards return warnings before a single byte is written, so an item changed since the
    /// comparison is never overwritten.
    /// </summary>
    private async Task<OperationResult> TransferAsync(Run run, SyncOperation op, CancellationToken ct)
    {
        // Confere que o snapshot da comparação bate antes de copiar ou de sobrescrever:
        //  - a origem sempre;
        //  - no Update, também o arquivo do destino que será sobrescrito.
        var src = Snapshot(op.Item, op.From);
        (long? Size, DateTime? Modified) dst = default;
        FileSystemItem? target = null;

        // The source has to still exist and be a file; a folder at that path counts as missing.
        var source = _fs.GetItem(op.SourcePath);
        if (source is null || source.IsDirectory)
        {
            return new OperationResult(op, OperationOutcome.Warning, "O arquivo de origem não existe mais; ignorado.", 0);
        }

        // Size and modified time must match the snapshot of the operation's From side exactly, so
        // even a changed timestamp on an unchanged file skips the transfer.
        if (source.Size != src.Size || source.ModifiedUtc != src.Modified)
        {
            return new OperationResult(op, OperationOutcome.Warning, "A origem mudou depois da comparação; ignorado. Compare novamente.", 0);
        }

        target = _fs.GetItem(op.TargetPath);

        if (op.Type == SyncOperationType.Copy)
        {
            // Cópia nunca sobrescreve: se o destino passou a existir depois da comparação, não é tocado.
            if (target is not null)
            {
                return new OperationResult(op, OperationOutcome.Warning, "O destino passou a existir depois da comparação; não foi sobrescrito. Compare novamente.", 0);
            }
        }
        else
        {
            // For an Update, the file being overwritten has to still match the snapshot of the To
            // side, which protects edits made on the target after the comparison.
            dst = Snapshot(op.Item, op.To);

            if (target is null || target.IsDirectory || target.Size != dst.Size || target.ModifiedUtc != dst.Modified)
            {
                return new OperationResult(op, OperationOutcome.Warning, "O destino mudou depois da comparação; não foi sobrescrito. Compare novamente.", 0);
            }
        }

        // The backup hook is passed only for an Update with BackupBeforeOverwrite enabled, because
        // a Copy never replaces an existing file.
        var opts = new SafeCopyOptions(
            PreserveTimestamps: run.Profile.PreserveTimestamps,
            PreserveAttributes: run.Profile.PreserveAttributes,
            VerifyHash: run.Profile.VerifyCopyByHash,
            BeforeReplace: op.Type == SyncOperationType.Update && run.Profile.BackupBeforeOverwrite
                ? c => BackupOverwrittenAsync(run, op, c)
                : null);

        // Progress goes to Run.AddBytes, a running total shared by all workers, while the returned
        // byte count is what ends up in the result.
        var bytes = await _copier.CopyAsync(op.SourcePath, op.TargetPath, source, opts,
            new InlineProgress<long>(run.AddBytes), ct);

        return new OperationResult(op, OperationOutcome.Succeeded, null, bytes);
    }

    private async Task BackupOverwrittenAsync(Run run, SyncOperation op, CancellationToken ct)
    {
        // Without a configured safety folder, a target file "docs/a.txt" is backed up to
        // <TargetRoot>/.SyncBackup/<stamp>/docs/a.txt, with a suffix if that name already exists.
        var safe = UniquePath(Path.Combine(run.SafetyRoot(op.To), op.RelativePath));
        _fs.CreateDirectory(Path.GetDirectoryName(safe));
        // The existing target is copied, not moved, and the safety area is marked as used only
        // after the copy succeeds.
        await _fs.CopyFileAsync(op.TargetPath, safe, null, ct);
        run.MarkSafetyUsed(op.To);
    }

    /// <summary>
    /// Deletes the file on the operation's To side, guarded by that side's snapshot, so the same
    /// code handles deletes on Source and on Target.
    /// </summary>
    private OperationResult Delete(Run run, SyncOperation op)
    {
        var snapshot = Snapshot(op.Item, op.To);
        var target = _fs.GetItem(op.TargetPath);
        var where = op.To == FileSide.Source ? "Source" : "Target";

        if (target is null)
        {
            return new OperationResult(op, OperationOutcome.Warning, "Já não existe no " + where + ".", 0);
        }

        // O arquivo pode ter sido alterado depois da comparação (semi-automático, destrutivo):
        // exclui só se continua exatamente como estava.
        if (target.IsDirectory || target.Size != snapshot.Size || target.ModifiedUtc != snapshot.Modified)
        {
            // Reached when the path became a folder or its size or time no longer match, so the
            // file is kept and only a warning is recorded.
            return new OperationResult(op, OperationOutcome.Warning, "O item mudou no " + where + " depois da comparação; não foi excluído. Compare novamente.", 0);
        }

        // Any strategy other than RecycleBin and SafetyFolder falls to the default branch and
        // deletes permanently.
        switch (run.Profile.DeleteStrategy)
        {
            case DeleteStrategy.RecycleBin:
                _fs.SendToRecycleBin(op.TargetPath);
                return new OperationResult(op, OperationOutcome.Succeeded, "Enviado para a Lixeira.", 0);

            case DeleteStrategy.SafetyFolder:
                // Uses the same safety path layout as the overwrite backup, so a run's removed and
                // overwritten files sit under one stamped folder.
                var safe = UniquePath(Path.Combine(run.SafetyRoot(op.To), op.RelativePath));
                _fs.CreateDirectory(Path.GetDirectoryName(safe));
                // The file is moved, so it leaves its original place and survives only in the
                // safety folder.
                _fs.MoveFile(op.TargetPath, safe, false);
                run.MarkSafetyUsed(op.To);
                return new OperationResult(op, OperationOutcome.Succeeded, "Movido para a pasta de segurança.", 0);

            default:
                _fs.DeleteFile(op.TargetPath);
                return new OperationResult(op, OperationOutcome.Succeeded, "Excluído permanentemente.", 0);
        }
    }

    private OperationResult DeleteDirectory(SyncOperation op)
    {
        var target = _fs.GetItem(op.TargetPath);

        if (target is null)
        {
            return new OperationResult(op, OperationOutcome.Warning, "Já não existe.", 0);
        }

        if (!target.IsDirectory)
        {
            return new OperationResult(op, OperationOutcome.Warning, "Não é mais uma pasta; ignorado.", 0);
        }

        // A DirectoryNotFoundException is let through to RunOneAsync, where it becomes the "item
        // disappeared" warning.
        try
        {
            _fs.DeleteEmptyDirectory(op.TargetPath);
            return new OperationResult(op, OperationOutcome.Succeeded, null, 0);
        }
        catch (IOException ex) when (ex is not DirectoryNotFoundException)
        {
            // Não está vazia: tem filhos que ficaram de fora do plano (filtro/ignorada).
            // Não é erro — é o comportamento conservador de nunca apagar mais do que foi comparado.
            return new OperationResult(op, OperationOutcome.Warning,
                "Pasta mantida: ainda contém itens (ex.: filtrados ou ignorados).", 0);
        }
    }

    /// <summary>Se o nome já existe na área de segurança, acrescenta um sufixo (nunca sobrescreve o backup anterior).</summary>
    private string UniquePath(string path)
    {
        // An existing name gets a dot and six hex characters of a new GUID, so "a.txt" becomes
        // something like "a.txt.1f3c9a".
        if (_fs.GetItem(path) is null) return path;
        return path + "." + Guid.NewGuid().ToString("N")[..6];
    }

    private void LogResult(OperationResult r)
    {
        var op = r.Operation;
        // The side marker is added only for operations on Source, so deletes on Target keep the
        // plain category.
        var side = op.To == FileSide.Source ? " [Source]" : "";

        var category = op.Type switch
        {
            SyncOperationType.Copy => "COPY",
            SyncOperationType.Update => "UPDATE",
            SyncOperationType.Delete => "DELETE" + side,
            SyncOperationType.CreateDirectory => "CREATE DIR",
            SyncOperationType.DeleteDirectory => "DELETE DIR" + side,
            _ => op.Type.ToString().ToUpperInvariant()
        };

        // Transfers log both paths; other types log the target path, or the relative path when the
        // target path is null.
        var detail = op.Type is SyncOperationType.Copy or SyncOperationType.Update
            ? op.SourcePath + " → " + op.TargetPath
            : (op.TargetPath ?? op.RelativePath);

        // Skipped and Cancelled outcomes are not logged one by one; they appear only in the final
        // counts.
        switch (r.Outcome)
        {
            case OperationOutcome.Succeeded:
                _log.Info(category, detail);
                break;

            case OperationOutcome.Warning:
                _log.Warning(category + " SKIPPED", detail + " | " + r.Message);
                break;

            case OperationOutcome.Failed:
                _log.Error("ERROR", op.RelativePath + " | " + r.Message);
                break;
        }
    }

    /// <summary>
    /// Used both for the early exits, with a forced status and a message, and for the normal end,
    /// where both are null.
    /// </summary>
    private ExecutionResult Finish(Run run, ExecutionStatus? forced, string? message, CancellationToken ct)
    {
        var results = run.Results.ToList();
        var failed = results.Count(r => r.Outcome == OperationOutcome.Failed);
        // Errors that the plan itself found are added to the warnings, so they cannot end in a
        // plain Success.
        var warnings = results.Count(r => r.Outcome == OperationOutcome.Warning) + run.Plan.ErrorCount;
        // E.g. 10 executable operations and 7 recorded results after a cancel give 3 not executed;
        // with a forced status all 10 count, and the value is clamped at zero below.
        var executable = run.Plan.ExecutableCount;

        // Com status forçado nada foi executado: todos os executáveis contam como não executados.
        var notExecuted = forced is null ? executable - results.Count : executable;

        // The checks go in order: forced status, then abort (Failed), then cancellation, then any
        // failure or warning (SuccessWithWarnings), then open conflicts. Failed operations without
        // an abort therefore give SuccessWithWarnings, not Failed.
        var status = forced ?? (run.AbortReason is not null
            ? ExecutionStatus.Failed
            : ct.IsCancellationRequested ? ExecutionStatus.Cancelled
            : failed > 0 || warnings > 0 ? ExecutionStatus.SuccessWithWarnings
            : run.Plan.ConflictCount > 0 ? ExecutionStatus.ConflictsUnresolved
            : ExecutionStatus.Success);

        // After an abort, its reason becomes the result message unless a forced message was given.
        message ??= run.AbortReason;

        var finishedAt = _time.GetUtcNow();
        string? safetyRoot = null;
        // When both sides used a safety area, the result reports the Target one, but both are
        // logged below.
        if (run.SafetyUsedTarget) safetyRoot = run.SafetyRoot(FileSide.Target);
        else if (run.SafetyUsedSource) safetyRoot = run.SafetyRoot(FileSide.Source);

        // Copied, updated and deleted counts include only successful operations, deleted counts
        // folders as well, and FilesCompared counts every operation in the plan, executable or
        // not.
        var result = new ExecutionResult
        {
            Status = status,
            StartedAt = run.StartedAt,
            FinishedAt = finishedAt,
            Message = message,
            SafetyFolder = safetyRoot,
            FilesCompared = run.Plan.Operations.Count,
            FilesCopied = Count(results, SyncOperationType.Copy),
            FilesUpdated = Count(results, SyncOperationType.Update),
            FilesDeleted = Count(results, SyncOperationType.Delete) + Count(results, SyncOperationType.DeleteDirectory),
            FilesSkipped = run.Plan.SkipCount,
            Conflicts = run.Plan.ConflictCount,
            Errors = failed,
            Warnings = warnings,
            NotExecuted = Math.Max(0, notExecuted),
            BytesTransferred = results.Sum(r => r.Bytes),
            Results = results
        };

        var summary = $"{status} | copiados {result.FilesCopied}, atualizados {result.FilesUpdated}, excluídos {result.FilesDeleted}, " +
                      $"erros {failed}, avisos {warnings}, conflitos {result.Conflicts}" + (message is null ? "" : " | " + message);

        // The log level follows the status, so cancelled and partial runs show as warnings and
        // failed runs as errors.
        if (status == ExecutionStatus.Failed) _log.Error("PROFILE FINISHED", summary);
        else if (status is ExecutionStatus.SuccessWithWarnings or ExecutionStatus.ConflictsUnresolved or ExecutionStatus.Cancelled) _log.Warning("PROFILE FINISHED", summary);
        else _log.Info("PROFILE FINISHED", summary);

        if (run.SafetyUsedTarget)
            _log.Info("SAFETY FOLDER", run.SafetyRoot(FileSide.Target));
        if (run.SafetyUsedSource)
            _log.Info("SAFETY FOLDER", run.SafetyRoot(FileSide.Source));

        return result;
    }

    /// <summary>
    /// Only Succeeded results of the given type count, so warnings and failures are left out of the
    /// per-type totals.
    /// </summary>
    private static int Count(List<OperationResult> results, SyncOperationType t)
        => results.Count(r => r.Outcome == OperationOutcome.Succeeded && r.Operation.Type == t);

    /// <summary>Estado de uma execução em curso (compartilhado pelos workers paralelos).</summary>
    private sealed class Run
    {
        /// <summary>
        /// When null, Report returns at once and no progress is sent.
        /// </summary>
        private readonly IProgress<ExecutionProgress>? _progress;
        private readonly Stopwatch _sw;
        private readonly CancellationTokenSource _abort;
        /// <summary>
        /// Taken once per run from local time, so all backups and moved files of one run share one
        /// stamped folder.
        /// </summary>
        private readonly string _stamp;

        private CancellationTokenSource? _linked;
        private long _completed;
        private long _bytes;
        /// <summary>
        /// Starts at -1000 in the constructor, so the first non-forced report already passes the
        /// 100 ms throttle.
        /// </summary>
        private long _lastReportMs;

        public Run(SyncPlan plan, SyncProfile profile, IProgress<ExecutionProgress>? progress, DateTimeOffset startedAt)
        {
            Plan = plan;
            Profile = profile;
            _progress = progress;
            StartedAt = startedAt;
            _sw = Stopwatch.StartNew();
            _abort = new CancellationTokenSource();
            _stamp = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
            _lastReportMs = -1000;

            var unc = PathUtil.IsUnc(plan.SourceRoot) || PathUtil.IsUnc(plan.TargetRoot);
            // A positive profile value wins; otherwise 2 workers if either root is a UNC path,
            // else 4.
            MaxParallel = profile.MaxParallelFileOperations > 0 ? profile.MaxParallelFileOperations : (unc ? 2 : 4);
        }

        public SyncPlan Plan { get; }
        public SyncProfile Profile { get; }
        public DateTimeOffset StartedAt { get; }
        public int MaxParallel { get; }

        /// <summary>
        /// Set only after the root checks pass, so it stays 0 on early exits.
        /// </summary>
        public int TotalOps { get; set; }
        public long TotalBytes { get; set; }

        public volatile bool SafetyUsedTarget;
        public volatile bool SafetyUsedSource;

        public bool IsAborted => AbortReason is not null;

        /// <summary>
        /// A concurrent queue because parallel workers record results at the same time.
        /// </summary>
        public ConcurrentQueue<OperationResult> Results { get; } = new();

        /// <summary>
        /// One slot, used by HandleFailureAsync so only one root recheck runs at a time.
        /// </summary>
        public SemaphoreSlim RootCheckGate { get; } = new(1, 1);

        public volatile string? CurrentFile;
        public volatile string? AbortReason;

        /// <summary>Pasta de segurança do lado pedido; a de Source leva <c>_source</c> no caminho para não colidir com a do Target no mesmo carimbo de data/hora.</summary>
        public string SafetyRoot(FileSide side)
        {
            // With a configured folder, Target uses <folder>/<stamp> and Source uses
            // <folder>/<stamp>/_source; otherwise each root gets its own .SyncBackup/<stamp>
            // folder.
            if (!string.IsNullOrWhiteSpace(Profile.SafetyFolderPath))
            {
                var single = Path.Combine(PathUtil.NormalizeRoot(Profile.SafetyFolderPath!), _stamp);
                return side == FileSide.Source ? Path.Combine(single, "_source") : single;
            }

            var root = side == FileSide.Source ? Plan.SourceRoot : Plan.TargetRoot;
            return Path.Combine(root, ".SyncBackup", _stamp);
        }

        /// <summary>Marca (thread-safe) o lado cuja área de segurança chegou a ser usada.</summary>
        public void MarkSafetyUsed(FileSide side)
        {
            if (side == FileSide.Source) SafetyUsedSource = true; else SafetyUsedTarget = true;
        }

        public CancellationToken Token(CancellationToken user)
        {
            // The linked source is created on first use from whichever user token is passed first.
            // CompareExchange keeps exactly one instance when workers race, and the losing one is
            // dropped.
            if (_linked is null)
                Interlocked.CompareExchange(ref _linked, CancellationTokenSource.CreateLinkedTokenSource(user, _abort.Token), null);
            return _linked!.Token;
        }

        public void Abort(string reason)
        {
            // Only the first reason is kept, so a later abort cannot replace the cause shown in
            // the result.
            AbortReason ??= reason;
            // Cancelling the abort source also cancels the linked token handed out by Token, which
            // stops sequential loops, Parallel and pending delays.
            _abort.Cancel();
        }

        public void AddBytes(long n) => Interlocked.Add(ref _bytes, n);

        public void Record(OperationResult r)
        {
            Results.Enqueue(r);
            // Counted with Interlocked because parallel workers record results at the same time;
            // Report reads it the same way.
            Interlocked.Increment(ref _completed);
        }

        public void Report(bool force)
        {
            if (_progress is null) return;

            var now = _sw.ElapsedMilliseconds;
            var last = Interlocked.Read(ref _lastReportMs);
            // E.g. last = 1000 and now = 1050 skip; now = 1120 passes, and the compare-exchange
            // then lets one racing worker claim the slot while the others return. Force bypasses
            // both checks.
            if (!force && now - last < 100) return;
            if (Interlocked.CompareExchange(ref _lastReportMs, now, last) != last && !force) return;

            var bytes = Interlocked.Read(ref _bytes);
            // At least 1 ms, so the throughput division never divides by zero at the very start of
            // a run.
            var seconds = Math.Max(_sw.Elapsed.TotalSeconds, 0.001);

            _progress.Report(new ExecutionProgress(
                CurrentFile, (int)Interlocked.Read(ref _completed), TotalOps,
                bytes, TotalBytes, bytes / seconds, _sw.Elapsed));
        }
    }
}
