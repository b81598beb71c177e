namespace SyncManager.Global.Enums
{
    /// <summary>
    /// Per-file actions, named as the database stores them; None is first, so default(SyncAction) is None.
    /// </summary>
    public enum SyncAction
    {
        None,
        DeleteFromLeftSource,
        DeleteFromRightSource,
        OverwriteInLeftSource,
        OverwriteInRightSource
    }
}
