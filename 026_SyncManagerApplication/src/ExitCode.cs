/*
 * Process exit codes, from success through specific failure and cancellation outcomes.
 */
namespace SyncManager.Application;

public enum ExitCode
{
    Success = 0,
    SuccessWithWarnings = 1,
    Error = 2,
    ConflictsUnresolved = 3,
    ProfileNotFound = 4,
    AlreadyRunning = 5,
    Cancelled = 6,
}
