/*
 * Immutable settings of one FTP sync task, tying a local folder to a remote path.
 */
using System;
using System.Collections.Generic;
using SyncManager.Core.Enums;

namespace SyncManager.Core.Models;

/// <summary>
/// Positional record, so reordering parameters breaks positional construction; ExcludedFolders may
/// be null, ExcludedExtensions may not.
/// </summary>
public sealed record FtpSyncTask(
    Guid Id, Guid ConnectionId, string Name,
    string LocalSourcePath, string RemoteTargetPath,
    FtpSyncMethod SyncMethod, FtpComparisonStrategy ComparisonStrategy,
    IReadOnlyList<string> ExcludedExtensions, IReadOnlyList<string>? ExcludedFolders,
    int MaxConcurrentTransfers, bool VerifyUploads,
    bool PauseBeforeExecution, bool PreviewPaused);
