/*
 * Message carrying a sync job's id, the SyncJobError built for it, the error type and a validity
 * flag, all set from the constructor.
 */
using System;
using SyncManager.Global.Enums;
using SyncManager.Global.Model;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Navigation
{
    public class ShowSyncJobErrorMessage : IShowSyncJobErrorMessage
    {
        public Guid SyncJobId { get; set; }
        public bool IsValid { get; set; }
        public SyncJobErrorTypes ErrorType { get; set; }

        public SyncJobError ErrorMessage { get; set; }

        /// <summary>
        /// The type is passed separately and is not read from errorMessage.JobErrorType.
        /// </summary>
        public ShowSyncJobErrorMessage(Guid syncJobId, SyncJobError errorMessage, SyncJobErrorTypes errorType, bool isValid)
        {
            SyncJobId = syncJobId;
            ErrorMessage = errorMessage;
            IsValid = isValid;
            ErrorType = errorType;
        }
    }
}
