/*
 * Builds and posts webhook notifications for FTP runs. SendNotificationAsync picks the webhook
 * from the task, falling back to the connection profile. When the type is None or the URL is blank
 * it sends nothing. Otherwise it builds a title, a text body of summary lines and a generic JSON
 * dictionary, and PostAsync decides which of these to serialize for the webhook type. A failed or
 * timed-out request surfaces through the returned task.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using SyncManager.Core.Abstractions;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;

namespace SyncManager.Infrastructure.Ftp;

/// <summary>
/// Envia o resultado de uma execução FTP por webhook (POST JSON) no formato de cada destino:
/// JSON genérico, Slack, Discord ou Microsoft Teams.
/// </summary>
public sealed class FtpNotificationService : IFtpNotificationService
{
    /// <summary>
    /// One static HttpClient is shared by all instances and calls; each request is cut off after 15
    /// seconds.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>Quantos nomes de arquivo cabem na mensagem; o resto vira "… e mais N".</summary>
    private const int MaxFileNames = 20;

    /// <inheritdoc/>
    public Task SendNotificationAsync(FtpSyncTask task, FtpConnectionProfile profile, FtpExecutionHistoryEntry executionResult, CancellationToken ct = default)
    {
        // A URL da tarefa tem prioridade; sem ela vale o webhook padrão da conexão.
        var own = !string.IsNullOrWhiteSpace(task.WebhookUrl);
        // Type and URL come from the same side: a task with its own URL uses its own type, even if
        // the profile has a different default type.
        var settings = new FtpWebhookSettings(task.Id, true,
            own ? task.WebhookType : profile.DefaultWebhookType,
            (own ? task.WebhookUrl : profile.DefaultWebhookUrl) ?? string.Empty,
            IncludeFileNames: true, IncludeConnectionDetails: true, IncludeErrors: true);

        // Here notifications are off: a completed task is returned and nothing is posted.
        if (settings.Type == FtpWebhookType.None || string.IsNullOrWhiteSpace(settings.DestinationUrl))
        {
            return Task.CompletedTask;
        }

        var title = $"SyncManager FTP: {executionResult.TaskName} — {DescribeStatus(executionResult.Status)}";
        var lines = new List<string>
        {
            $"Arquivos: {executionResult.ProcessedFiles} de {executionResult.TotalFiles} processados, {executionResult.FailedFiles} com falha",
            $"Transferido: {executionResult.TotalBytesTransferred:N0} bytes em {executionResult.Duration:hh\\:mm\\:ss}"
        };
        if (settings.IncludeConnectionDetails)
        {
            lines.Add($"Conexão: {profile.Name} ({profile.Host}:{profile.Port})");
        }
        if (settings.IncludeErrors && !string.IsNullOrWhiteSpace(executionResult.ErrorMessage))
        {
            lines.Add("Erro: " + executionResult.ErrorMessage);
        }
        if (settings.IncludeFileNames && executionResult.FilesAffected.Count > 0)
        {
            // Up to MaxFileNames entries are listed, each marked ✓ or ✗ with action and path, plus
            // the error in parentheses when present; e.g. 27 affected files give 20 lines, then "…
            // e mais 7 arquivo(s)".
            lines.AddRange(executionResult.FilesAffected.Take(MaxFileNames).Select(f =>
                $"{(f.Success ? "✓" : "✗")} {f.Action}: {f.RelativePath}" + (settings.IncludeErrors && f.Error != null ? $" ({f.Error})" : "")));
            if (executionResult.FilesAffected.Count > MaxFileNames)
            {
                lines.Add($"… e mais {executionResult.FilesAffected.Count - MaxFileNames} arquivo(s)");
            }
        }

        // Unlike the text body, the files entry here holds every affected file, with no
        // MaxFileNames cap.
        var generic = new Dictionary<string, object?>
        {
            ["event"] = "ftp-sync-completed",
            ["taskId"] = executionResult.TaskId,
            ["taskName"] = executionResult.TaskName,
            ["connection"] = settings.IncludeConnectionDetails ? $"{profile.Host}:{profile.Port}" : null,
            ["status"] = executionResult.Status.ToString(),
            ["executedAtUtc"] = executionResult.ExecutedAt,
            ["durationSeconds"] = executionResult.Duration.TotalSeconds,
            ["totalFiles"] = executionResult.TotalFiles,
            ["processedFiles"] = executionResult.ProcessedFiles,
            ["failedFiles"] = executionResult.FailedFiles,
            ["bytesTransferred"] = executionResult.TotalBytesTransferred,
            ["error"] = settings.IncludeErrors ? executionResult.ErrorMessage : null,
            ["files"] = settings.IncludeFileNames
                ? executionResult.FilesAffected.Select(f => new { path = f.RelativePath, action = f.Action.ToString(), success = f.Success, error = f.Error })
                : null
        };

        return PostAsync(settings.DestinationUrl, settings.Type, title, string.Join("\n", lines), generic, ct);
    }

    /// <inheritdoc/>
    public Task SendTestWebhookAsync(string webhookUrl, FtpWebhookType webhookType, CancellationToken ct = default)
    {
        // Unlike SendNotificationAsync, a blank URL here throws instead of quietly sending
        // nothing.
        if (string.IsNullOrWhiteSpace(webhookUrl))
        {
            throw new ArgumentException("Informe a URL do webhook.", nameof(webhookUrl));
        }

        const string title = "SyncManager FTP: teste de webhook";
        const string text = "Se você está lendo isto, as notificações desta tarefa chegarão aqui.";
        var generic = new Dictionary<string, object?> { ["event"] = "test", ["title"] = title, ["message"] = text };
        return PostAsync(webhookUrl, webhookType, title, text, generic, ct);
    }

    private static async Task PostAsync(string url, FtpWebhookType type, string title, string text,
        Dictionary<string, object?> generic, CancellationToken ct)
    {
        // Slack and Discord get one text field with the title in bold in each one's markup, *…* or
        // **…**. Teams gets a MessageCard with line breaks turned into <br>. Any other type gets
        // the generic dictionary.
        object payload = type switch
        {
            FtpWebhookType.Slack => new Dictionary<string, object> { ["text"] = $"*{title}*\n{text}" },
            FtpWebhookType.Discord => new Dictionary<string, object> { ["content"] = $"**{title}**\n{text}" },
            FtpWebhookType.Teams => new Dictionary<string, object>
            {
                ["@type"] = "MessageCard",
                ["@context"] = "https://schema.org/extensions",
                ["summary"] = title,
                ["title"] = title,
                ["text"] = text.Replace("\n", "<br>")
            },
            _ => (object)generic
        };

        using var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
        using var response = await Http.PostAsync(url, content, ct);
        // A non-success status throws HttpRequestException, so callers see failed deliveries.
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Any status other than these three is shown as FALHOU.
    /// </summary>
    private static string DescribeStatus(FtpExecutionStatus status) => status switch
    {
        FtpExecutionStatus.Success => "concluída",
        FtpExecutionStatus.Warning => "concluída com falhas",
        FtpExecutionStatus.Cancelled => "cancelada",
        _ => "FALHOU"
    };
}
