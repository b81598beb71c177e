/*
 * Maps a finished run's ExecutionStatus to the CLI's ExitCode. The four named statuses map
 * one-to-one, and every other status, such as Failed, becomes ExitCode.Error.
 */
using SyncManager.Core.Enums;

namespace SyncManager.Application;

/// <summary>Documented exit codes for the CLI runner.</summary>
public static class ExitCodes
{
    public static ExitCode From(ExecutionStatus status) => status switch
    {
        ExecutionStatus.Success => ExitCode.Success,
        ExecutionStatus.SuccessWithWarnings => ExitCode.SuccessWithWarnings,
        ExecutionStatus.ConflictsUnresolved => ExitCode.ConflictsUnresolved,
        ExecutionStatus.Cancelled => ExitCode.Cancelled,
        _ => ExitCode.Error
    };
}
