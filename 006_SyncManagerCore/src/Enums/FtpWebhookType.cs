namespace SyncManager.Core.Enums;

public enum FtpWebhookType
{
    /// <summary>Sem webhook: é o DEFAULT 0 das colunas WebhookType/DefaultWebhookType (migração 5).</summary>
    None = 0,
    GenericJson = 1,
    Slack = 2,
    Discord = 3,
    Teams = 4,
    /// <summary>
    /// MicrosoftTeams is an alias that shares the value 4 with Teams. Both names parse to the same
    /// value, and formatting the value yields a single name.
    /// </summary>
    MicrosoftTeams = Teams,
}
