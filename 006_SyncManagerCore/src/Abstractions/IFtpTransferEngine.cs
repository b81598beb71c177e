/*
 * Runs one FTP sync task over a connection profile, with optional approved checklist items and
 * optional progress and protocol-log reporters, returning a history entry.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public interface IFtpTransferEngine
{
	Task<FtpExecutionHistoryEntry> ExecuteTransferAsync(
		FtpSyncTask task,
		FtpConnectionProfile profile,
		IReadOnlyList<FtpChecklistItem>? approvedItems,
		IProgress<FtpTransferProgressInfo>? progress = null,
		IProgress<FtpProtocolLogEntry>? logProgress = null,
		CancellationToken ct = default);
}
