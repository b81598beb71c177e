namespace SyncManager.Global.Enums
{
    /// <summary>
    /// None is first, so a default SyncDirection means no direction chosen.
    /// </summary>
    public enum SyncDirection
    {
        None,
        LeftToRight,
        RightToLeft,
        Bidirectional,
    }
}
