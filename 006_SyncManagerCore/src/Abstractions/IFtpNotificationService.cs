/*
 * Sends a notification for one FTP run, given its task, profile and history entry, and sends a
 * test webhook of a given type.
 */
using System.Threading;
using System.Threading.Tasks;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Core.Abstractions;

public interface IFtpNotificationService
{
    Task SendNotificationAsync(FtpSyncTask task, FtpConnectionProfile profile, FtpExecutionHistoryEntry executionResult, CancellationToken ct = default);
    Task SendTestWebhookAsync(string webhookUrl, FtpWebhookType webhookType, CancellationToken ct = default);
}
