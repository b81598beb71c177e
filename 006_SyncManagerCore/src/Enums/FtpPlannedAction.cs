namespace SyncManager.Core.Enums;

public enum FtpPlannedAction
{
    /// <summary>
    /// Upload actions come first and download actions come after them. The numbers are explicit, so
    /// adding members does not shift them.
    /// </summary>
    Keep = 0,
    UploadNew = 1,
    UpdateExisting = 2,
    DeleteRemote = 3,
    IgnoreManual = 4,
    DownloadNew = 5,
    UpdateLocal = 6,
    DeleteLocal = 7,
    /// <summary>Os dois lados mudaram: fica para decisão manual e nunca é transferido.</summary>
    Conflict = 8
}
