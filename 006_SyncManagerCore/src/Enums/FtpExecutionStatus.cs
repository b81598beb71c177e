/*
 * Final outcome of an FTP run; Success is zero, the default.
 */
namespace SyncManager.Core.Enums;

public enum FtpExecutionStatus
{
    Success = 0,
    Warning = 1,
    Failed = 2,
    Cancelled = 3
}
