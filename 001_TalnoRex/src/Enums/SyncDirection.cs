namespace TalnoRex.Enums;

/// <summary>
/// Sync direction.
/// </summary>
public enum SyncDirection
{
    /// <summary>
    /// MANUAL Left -> Right
    /// </summary>
    LEFTTORIGHT,
    /// <summary>
    /// MANUAL Right -> Left
    /// </summary>
    RIGHTTOLEFT,
    /// <summary>
    /// Changes are applied in both directions.
    /// </summary>
    BIDIRECTIONAL,
    /// <summary>
    /// NOT_SET means no direction has been chosen yet.
    /// </summary>
    NOT_SET,
}
