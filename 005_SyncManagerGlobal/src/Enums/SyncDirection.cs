namespace SyncManager.Global.Enums
{
    /// <summary>
    /// NotSet is first, so a default SyncDirection means no direction chosen.
    /// </summary>
    public enum SyncDirection
    {
        NotSet,
        LeftToRight,
        RightToLeft,
        Bidirectional,
    }
}
