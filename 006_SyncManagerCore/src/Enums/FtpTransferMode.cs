/*
 * Data connection mode for FTP; Passive is zero and thus the default.
 */
namespace SyncManager.Core.Enums;

public enum FtpTransferMode
{
    Passive = 0,
    Active = 1
}
