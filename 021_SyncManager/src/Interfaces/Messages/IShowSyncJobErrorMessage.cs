/*
 * Identifies a job by Guid and carries its error, error type and validity flag.
 */
using SyncManager.Global.Model;
using System;

namespace SyncManager.Interfaces.Messages
{
    public interface IShowSyncJobErrorMessage
    {
        Guid SyncJobId { get; }
        SyncJobError ErrorMessage { get; }
        Global.Enums.SyncJobErrorTypes ErrorType { get; }
        bool IsValid { get; }
    }
}
