/*
 * Deletes old sync log entries after each sync job finishes. Start, which Autofac calls for
 * IStartable components once the container is built, subscribes to the auto and manual job-ended
 * messages. Both handlers pass the finished job's log to the database service's age-based cleanup.
 * Any exception from that call is logged and not rethrown, so a failed cleanup never reaches the
 * message hub.
 */
using System;
using Autofac;
using Easy.MessageHub;
using SyncManager.Database;
using SyncManager.Global.Model;
using SyncManager.Interfaces.Services;
using SyncManager.Interfaces.ViewModels;
using SyncManager.Messages.Operations;

namespace SyncManager.ViewModel.Services
{
    public class CleanupService : ICleanupService, IStartable
    {
        private readonly IDbService _databaseService;
        private readonly CytaLin.Commons.Interfaces.ICytaLin _logger;
        private readonly IMessageHub _messageHub;

        public CleanupService(IDbService databaseService, IMessageHub messageHub, CytaLin.Commons.Interfaces.ICytaLin logger)
        {
            _messageHub = messageHub;
            _databaseService = databaseService;
            _logger = logger;
        }

        private void SubscribeToMessages()
        {
            _messageHub.Subscribe<NotifyAutoSyncJobEndedMessage>(OnAutoSyncJobEnded);
            _messageHub.Subscribe<NotifyManualSyncJobEndedMessage>(OnManualSyncJobEnded);
        }

        private void OnManualSyncJobEnded(NotifyManualSyncJobEndedMessage obj)
        {
            // Null-conditional access means a message with no job or no log passes null on to the
            // cleanup call.
            CleanupLogItems(obj?.SyncJob?.SyncLog);
        }

        private void OnAutoSyncJobEnded(NotifyAutoSyncJobEndedMessage obj)
        {
            CleanupLogItems(obj?.SyncJob?.SyncLog);
        }

        /// <summary>
        /// syncLog is handed to the database service as is, including null.
        /// </summary>
        private void CleanupLogItems(SyncLog? syncLog)
        {
            try
            {
                _databaseService.ClearLogsOlderThan3Month(syncLog);
            }
            catch (Exception ex)
            {
                _logger?.Error("Error while deleting old logs.", ex);
            }
        }
        public void Start()
        {
            SubscribeToMessages();
        }
    }
}
