/*
 * Sync methods for FTP tasks; UpdateTarget, being zero, is the default.
 */
namespace SyncManager.Core.Enums;

public enum FtpSyncMethod
{
    UpdateTarget = 0,
    MirrorSource = 1,
    CopyNewOnly = 2,
    DownloadServer = 3
}
