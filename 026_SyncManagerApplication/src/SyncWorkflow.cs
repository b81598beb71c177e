/*
 * Runs a sync profile in two phases. CompareAsync freezes a clone of the profile, validates it,
 * scans source and target in parallel, compares them and builds a plan. ExecuteAsync then takes a
 * per-profile lock, runs that plan and records sync and execution history. The CompareOutcome from
 * the first phase is all the second phase receives, and RefreshItemsAsync patches it for given
 * paths without rescanning. Per-file sync history (FileSyncState) links the phases for
 * Synchronization profiles: it is read during comparison and rewritten after execution from what
 * actually succeeded.
 */
using SyncManager.Core.Abstractions;
using SyncManager.Core.Comparison;
using SyncManager.Core.Enums;
using SyncManager.Core.Filtering;
using SyncManager.Core.Models;
using SyncManager.Core.Paths;

namespace SyncManager.Application;

/// <summary>
/// Orchestrates Compare and Execute. Has no UI or real-filesystem dependencies of its own:
/// it only composes interfaces, so everything is testable with fakes.
/// </summary>
public sealed class SyncWorkflow
{
    /// <summary>
    /// A root-level folder name that both scans exclude through ExcludedRootFolderNames, so its
    /// contents never enter a comparison.
    /// </summary>
    public const string SafetyFolderName = ".SyncBackup";

    private readonly IFileSystemScanner _scanner;
    private readonly DirectoryComparer _comparer;
    private readonly ISyncPlanner _planner;
    private readonly ISyncExecutor _executor;
    private readonly PreflightValidator _preflight;
    private readonly ILogService _log;
    private readonly IExecutionHistoryRepository _history;
    private readonly SettingsService _settings;
    private readonly IProfileLockProvider _locks;
    private readonly IFileSyncStateRepository _states;
    private readonly IFileSystem _fs;

    public SyncWorkflow(
        IFileSystemScanner scanner,
        DirectoryComparer comparer,
        ISyncPlanner planner,
        ISyncExecutor executor,
        PreflightValidator preflight,
        ILogService log,
        IExecutionHistoryRepository history,
        SettingsService settings,
        IProfileLockProvider locks,
        IFileSyncStateRepository states,
        IFileSystem fs)
    {
        _scanner = scanner;
        _comparer = comparer;
        _planner = planner;
        _executor = executor;
        _preflight = preflight;
        _log = log;
        _history = history;
        _settings = settings;
        _locks = locks;
        _states = states;
        _fs = fs;
    }

    public async Task<CompareOutcome> CompareAsync(
        SyncProfile profileInput, IProgress<string>? status, CancellationToken ct)
    {
        // Frozen per run: the caller is free to keep editing its copy while we run.
        var profile = profileInput.Clone();

        // Zero or negative means automatic: the value comes from settings, using
        // MaxParallelNetwork when either path is UNC, else MaxParallelLocal. Example: source C:\a
        // with target \\server\share uses the network value.
        if (profile.MaxParallelFileOperations <= 0)
        {
            var settings = await _settings.LoadAsync(ct);
            var network = PathUtil.IsUnc(profile.SourcePath.Trim()) || PathUtil.IsUnc(profile.TargetPath.Trim());
            profile.MaxParallelFileOperations = network
                ? settings.MaxParallelNetwork
                : settings.MaxParallelLocal;
        }

        // Preflight runs with requireWrite: false because comparing writes nothing. Every error is
        // logged before one exception carrying them all is thrown.
        var preflight = await _preflight.ValidateAsync(profile, requireWrite: false, ct);
        if (!preflight.IsValid)
        {
            foreach (var e in preflight.Errors) _log.Error("PREFLIGHT", e);
            throw new SyncValidationException(preflight.Errors);
        }

        var source = PathUtil.NormalizeRoot(profile.SourcePath);
        var target = PathUtil.NormalizeRoot(profile.TargetPath);

        _log.Info("COMPARE START", $"{source} ⇄ {target} | {profile.Method}");

        // RetryDelayMs is floored at 1, so a zero or negative configured delay still gives a
        // positive wait.
        var scanOptions = new ScanOptions(
            profile.IncludeSubfolders,
            profile.IncludeHidden,
            profile.IncludeSystem,
            new PathFilter(profile.ExcludePatterns, profile.IncludePatterns,
                profile.FilterCaseSensitive, profile.FilterWildcards),
            ExcludedRootFolderNames: new[] { SafetyFolderName },
            TransientRetries: profile.TransientRetryCount,
            RetryDelayMs: Math.Max(1, profile.TransientRetryDelayMs));

        status?.Report("Lendo Source e Target...");

        // Both scans report through this one sink, so status lines from source and target
        // interleave.
        var itemProgress = new SyncedProgress<ScanProgress>(p =>
            status?.Report($"Lendo... {p.ItemsFound:N0} itens ({p.CurrentDirectory})"));

        var sourceTask = _scanner.ScanAsync(source, scanOptions, itemProgress, ct);
        var targetTask = _scanner.ScanAsync(target, scanOptions, itemProgress, ct);
        // Both trees are scanned concurrently; scans[0] is the source and scans[1] the target,
        // following the order passed to WhenAll.
        var scans = await Task.WhenAll(sourceTask, targetTask);

        // Null for non-Synchronization methods, which the planner below then receives as a state
        // count of 0.
        var states = await LoadStatesAsync(profile, ct);

        var compareOptions = BuildCompareOptions(profile, source, target);
        status?.Report("Comparando...");

        var comparison = await _comparer.CompareAsync(
            scans[0], scans[1], compareOptions,
            new SyncedProgress<int>(n => status?.Report($"Comparando... {n:N0} itens")),
            ct, states);

        var plan = _planner.Build(comparison, profile, states?.Count ?? 0);

        _log.Info("COMPARE FINISHED",
            $"analisados {comparison.Analyzed:N0}, copiar {plan.CopyCount}, atualizar {plan.UpdateCount}, excluir {plan.DeleteCount}, " +
            $"ignorar {plan.SkipCount}, conflitos {plan.ConflictCount}, erros {plan.ErrorCount}");

        // A blocked plan is only logged here; the outcome is still returned with that plan.
        if (plan.IsBlocked) _log.Warning("PLAN BLOCKED", plan.BlockedReason!);

        return new CompareOutcome(profile, comparison, plan);
    }

    /// <summary>
    /// Shared by CompareAsync and RefreshItemsAsync so a refresh compares with the same settings. A
    /// negative tolerance becomes zero, and parallelism is clamped to 1..32, e.g. 0 becomes 1 and
    /// 64 becomes 32.
    /// </summary>
    private static CompareOptions BuildCompareOptions(SyncProfile profile, string source, string target) =>
        new(source, target,
            TimeSpan.FromSeconds(Math.Max(0, profile.TimestampToleranceSeconds)),
            profile.VerifyContentByHash,
            Math.Clamp(profile.MaxParallelFileOperations, 1, 32));

    /// <summary>
    /// Loads the known sync history for a pair profile, indexed by relative path. Returns null
    /// for any other method, which keeps no history, and an empty dictionary for unsaved
    /// profiles (id 0), so no stored state is ever used for them.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, FileSyncState>?> LoadStatesAsync(
        SyncProfile profile, CancellationToken ct)
    {
        if (profile.Method != SyncMethod.Synchronization) return null;
        if (profile.Id <= 0) return new Dictionary<string, FileSyncState>(StringComparer.OrdinalIgnoreCase);
        return await _states.GetAllAsync(profile.Id, ct);
    }

    /// <summary>
    /// Re-examines only the given relative paths after an executed band: each one is re-statted
    /// on disk and compared again, items gone from both sides are dropped, and everything else is
    /// left untouched. Entry counts and the plan are updated incrementally rather than
    /// re-walking the source and target trees.
    /// </summary>
    public async Task<CompareOutcome> RefreshItemsAsync(
        CompareOutcome outcome, IEnumerable<string> relativePaths, CancellationToken ct = default)
    {
        var profile = outcome.Profile;
        // Duplicate paths collapse here, case-insensitively, so each one is statted and counted
        // once.
        var paths = new HashSet<string>(relativePaths, StringComparer.OrdinalIgnoreCase);
        var options = BuildCompareOptions(profile, outcome.Comparison.SourceRoot, outcome.Comparison.TargetRoot);
        var states = await LoadStatesAsync(profile, ct);

        var oldItems = outcome.Comparison.Items.ToDictionary(i => i.RelativePath, StringComparer.OrdinalIgnoreCase);
        var newItems = new Dictionary<string, ComparisonItem>(StringComparer.OrdinalIgnoreCase);
        var sourceCount = outcome.Comparison.SourceEntryCount;
        var targetCount = outcome.Comparison.TargetEntryCount;

        foreach (var rel in paths)
        {
            ct.ThrowIfCancellationRequested();
            var s = Stat(options.SourceRoot, rel);
            var t = Stat(options.TargetRoot, rel);

            oldItems.TryGetValue(rel, out var oldItem);
            // Counts change by the difference in existence. Example: an item that was only in
            // source and now exists on both sides leaves sourceCount as it was and adds 1 to
            // targetCount.
            sourceCount += (s is not null ? 1 : 0) - (oldItem?.SourceExists == true ? 1 : 0);
            targetCount += (t is not null ? 1 : 0) - (oldItem?.TargetExists == true ? 1 : 0);

            // Gone from both sides: the old item is dropped and, because the path is in paths, its
            // plan operations are removed with no replacement.
            if (s is null && t is null)
            {
                oldItems.Remove(rel);
                continue;
            }

            FileSyncState? state = null;
            // Besides this path's entry, which may be absent, CompareOneAsync is told whether any
            // history was loaded at all.
            states?.TryGetValue(rel, out state);
            newItems[rel] = await _comparer.CompareOneAsync(rel, s, t, options, state, states is not null, ct);
        }

        // Untouched items keep their old entries, refreshed ones replace them, and the list is
        // re-sorted by path.
        var items = oldItems.Values.Where(i => !newItems.ContainsKey(i.RelativePath))
            .Concat(newItems.Values)
            .OrderBy(i => i.RelativePath, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Counts are floored at 0 in case the incremental adjustments go below it; StaleStatePaths
        // carries over unchanged.
        var comparison = new ComparisonResult(
            outcome.Comparison.SourceRoot, outcome.Comparison.TargetRoot,
            items, Math.Max(0, sourceCount), Math.Max(0, targetCount),
            outcome.Comparison.StaleStatePaths);

        // All operations for refreshed paths are replaced by one newly planned operation per
        // surviving item; the others stay as they were.
        var operations = outcome.Plan.Operations.Where(o => !paths.Contains(o.RelativePath)).ToList();
        operations.AddRange(newItems.Values.Select(i => _planner.PlanItem(i, profile)));
        operations.Sort((a, b) => string.Compare(a.RelativePath, b.RelativePath, StringComparison.OrdinalIgnoreCase));

        var plan = outcome.Plan.WithOperations(operations);
        // A new outcome is returned; the one passed in is not modified.
        return outcome with { Comparison = comparison, Plan = plan };
    }

    /// <summary>
    /// Builds a FileEntry for one path, or null when it is missing. An I/O or access error also
    /// gives null, so the item is counted as absent.
    /// </summary>
    private FileEntry? Stat(string root, string rel)
    {
        try
        {
            var full = Path.Combine(root, rel);
            var item = _fs.GetItem(full);
            return item is null ? null :
                new FileEntry(rel, full, item.IsDirectory, item.IsDirectory ? 0 : item.Size,
                    item.ModifiedUtc, item.Attributes);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public async Task<ExecutionResult> ExecuteAsync(
        CompareOutcome outcome, IProgress<ExecutionProgress>? progress, CancellationToken ct)
    {
        // Saved profiles (id > 0) hold the cross-process lock until the method ends, which covers
        // execution and both history writes. A busy lock throws ProfileBusyException before
        // anything runs. Unsaved profiles run without a lock.
        using var profileLock = outcome.Profile.Id > 0
            ? _locks.TryAcquire(outcome.Profile.Id) ?? throw new ProfileBusyException(outcome.Profile.Name)
            : null;

        var result = await _executor.ExecuteAsync(outcome.Plan, outcome.Profile, progress, ct);

        // Both follow-up writes are best effort: a failure is logged as a warning and the
        // execution result is still returned.
        try { await RecordSyncStatesAsync(outcome, result); }
        catch (Exception e) { _log.Warning("SYNC STATE", "Não foi possível gravar o histórico de sincronização (o próximo sync pode apontar conflitos): " + e.Message); }

        try
        {
            var history = ExecutionHistory.From(outcome.Profile, outcome.Plan, result);
            // Passes CancellationToken.None, so history is still written after a cancelled run.
            await _history.AddAsync(history, result.Results, CancellationToken.None);
        }
        catch (Exception e) { _log.Warning("HISTORY", "Não foi possível gravar o histórico: " + e.Message); }

        return result;
    }

    /// <summary>
    /// Records, for every file the executed plan touched successfully (including no-change
    /// refreshes and already-settled conflicts), the resulting Source/Target fingerprint, so
    /// the next TwoWay compare can tell which side actually changed. Operations that failed,
    /// were skipped, or did not run at all (cancelled/paused before their band) keep their old
    /// state, so they stay detectable. A path that is both recorded and marked for removal
    /// keeps its recorded state.
    /// </summary>
    private async Task RecordSyncStatesAsync(CompareOutcome outcome, ExecutionResult result)
    {
        var plan = outcome.Plan;
        var profile = outcome.Profile;
        // Only saved Synchronization profiles keep state, and a failed run with no per-operation
        // results changes nothing.
        if (plan.Method != SyncMethod.Synchronization || profile.Id <= 0) return;
        if (result.Status == ExecutionStatus.Failed && result.Results.Count == 0) return;

        // Any path with a non-succeeded result is unsettled and is taken out of both sets below,
        // even if another operation on it succeeded.
        var unsettled = new HashSet<string>(
            result.Results.Where(r => r.Outcome != OperationOutcome.Succeeded).Select(r => r.Operation.RelativePath),
            StringComparer.OrdinalIgnoreCase);

        var resolved = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var removed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Successful copies, updates and directory creations mark a path for re-fingerprinting;
        // successful deletes mark it for removal; other types are ignored here.
        foreach (var r in result.Results.Where(r => r.Outcome == OperationOutcome.Succeeded))
        {
            switch (r.Operation.Type)
            {
                case SyncOperationType.Copy:
                case SyncOperationType.Update:
                case SyncOperationType.CreateDirectory:
                    resolved.Add(r.Operation.RelativePath);
                    break;
                case SyncOperationType.Delete:
                case SyncOperationType.DeleteDirectory:
                    removed.Add(r.Operation.RelativePath);
                    break;
            }
        }

        // Skip operations that record state are settled without file changes, e.g. identical files
        // or resolved conflicts.
        foreach (var op in plan.Operations.Where(o => o.RecordsState && o.Type == SyncOperationType.Skip))
            resolved.Add(op.RelativePath);
        foreach (var p in plan.StaleStatePaths) removed.Add(p);

        resolved.ExceptWith(unsettled);
        removed.ExceptWith(unsettled);
        // Order matters: unsettled paths leave both sets first, then resolved wins over removed.
        // Example: a path with a succeeded Delete and a state-recording Skip ends up only in
        // resolved.
        removed.ExceptWith(resolved);

        var now = DateTimeOffset.UtcNow;
        var upserts = new List<FileSyncState>(resolved.Count);
        // Paths whose state cannot be built are neither upserted nor deleted, so their old state
        // is kept.
        foreach (var rel in resolved)
        {
            var state = await BuildStateAsync(profile, plan, rel, now);
            if (state is not null) upserts.Add(state);
        }

        await _states.UpsertManyAsync(upserts);
        await _states.DeleteManyAsync(profile.Id, removed.ToList());

        if (upserts.Count + removed.Count > 0)
            _log.Info("SYNC STATE", $"histórico atualizado: {upserts.Count} gravados, {removed.Count} removidos");
    }

    /// <summary>
    /// Fingerprints one path as it now is on disk: size and UTC modified time per side for files,
    /// plus content hashes only when the profile verifies by hash.
    /// </summary>
    private async Task<FileSyncState?> BuildStateAsync(
        SyncProfile profile, SyncPlan plan, string rel, DateTimeOffset now)
    {
        try
        {
            var s = Path.Combine(plan.SourceRoot, rel);
            var t = Path.Combine(plan.TargetRoot, rel);
            var si = _fs.GetItem(s);
            var ti = _fs.GetItem(t);
            // Requires the path on both sides and of the same kind; anything else yields no state.
            if (si is null || ti is null || si.IsDirectory != ti.IsDirectory) return null;

            string? hs = null;
            string? ht = null;
            if (!si.IsDirectory && profile.VerifyContentByHash)
            {
                // A hashing I/O failure clears both hashes but keeps the state, so size and time
                // are still recorded.
                try
                {
                    hs = await _fs.ComputeHashAsync(s, CancellationToken.None);
                    ht = await _fs.ComputeHashAsync(t, CancellationToken.None);
                }
                catch (IOException)
                {
                    hs = null;
                    ht = null;
                }
            }

            // Directories record only the directory flag, with no sizes or times.
            return new FileSyncState(
                profile.Id, rel, si.IsDirectory,
                si.IsDirectory ? null : si.Size,
                ti.IsDirectory ? null : ti.Size,
                si.IsDirectory ? null : si.ModifiedUtc,
                ti.IsDirectory ? null : ti.ModifiedUtc,
                hs, ht, now);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return null; }
    }

    /// <summary>
    /// Forgets the known sync history for this profile (see <see cref="FileSyncState"/>), so
    /// the next TwoWay compare falls back to treating it as a first sync again.
    /// </summary>
    public Task ResetSyncStateAsync(int profileId, CancellationToken ct = default) =>
        _states.DeleteAllAsync(profileId, ct);

    /// <summary>
    /// Runs the callback at once on the reporting thread, instead of posting it to a captured
    /// context as Progress&lt;T&gt; does.
    /// </summary>
    private sealed class SyncedProgress<T> : IProgress<T>
    {
        private readonly Action<T> _action;
        public SyncedProgress(Action<T> action) => _action = action;
        public void Report(T value) => _action(value);
    }
}
