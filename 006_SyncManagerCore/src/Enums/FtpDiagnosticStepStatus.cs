/*
 * State of one diagnostic step, from Pending and Running to its outcome.
 */
namespace SyncManager.Core.Enums;

public enum FtpDiagnosticStepStatus
{
    Pending = 0,
    Running = 1,
    Success = 2,
    Warning = 3,
    Failed = 4
}
