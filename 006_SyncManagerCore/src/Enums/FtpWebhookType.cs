namespace SyncManager.Core.Enums;

public enum FtpWebhookType
{
    GenericJson = 0,
    Slack = 1,
    Discord = 2,
    Teams = 3,
    /// <summary>
    /// MicrosoftTeams is an alias that shares the value 3 with Teams. Both names parse to the same
    /// value, and formatting the value yields a single name.
    /// </summary>
    MicrosoftTeams = Teams,
}
