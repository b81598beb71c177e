namespace SyncManager.Global.Enums
{
    /// <summary>
    /// Per-file actions; Undefined is last, so default(SyncAction) is Copy.
    /// </summary>
    public enum SyncAction
    {
        Copy,
        Rename,
        Delete,
        Error,
        Undefined
    }
}
