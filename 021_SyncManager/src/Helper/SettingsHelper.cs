/*
 * Pushes one global setting onto every stored sync job. Each Apply method loads all jobs through
 * LoadAllSyncJobs and sets a single flag on each. It then saves that job with UpdateSyncJob and
 * publishes a NotifyUpdatedSyncJobMessage for it, one job at a time. LoadAllSyncJobs returns null
 * when the database reports itself invalid or reading throws, and each Apply method then does
 * nothing beyond its log line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;
using SyncManager.Global.Model;
using CytaLin.Commons.Interfaces;
using SyncManager.Interfaces.Messages;
using SyncManager.Messages.Operations;
using Easy.MessageHub;
using SyncManager.Database;

namespace SyncManager.Helper
{
    public class SettingsHelper
    {
        private IDbService _dbService;
        private ICytaLin _logger;
        private IMessageHub _messageHub;

        /// <summary>
        /// All three dependencies are stored as passed; none is checked for null.
        /// </summary>
        public SettingsHelper(ICytaLin logger, IDbService dbService, IMessageHub messagHub)
        {
            _dbService = dbService;
            _logger = logger;
            _messageHub = messagHub;
        }

        /// <summary>
        /// Errors are logged and swallowed here, so callers see only null from loading, never an
        /// exception.
        /// </summary>
        private List<SyncJob> LoadAllSyncJobs()
        {
            try
            {
                if(_dbService.IsDatabaseValid())
                {
                    _dbService.GetSyncJobs().ToList();
                    return _dbService.GetSyncJobs().ToList();
                }
                else
                {
                    _logger.Error("Database is not valid.");
                }
            }
            catch (Exception)
            {
                _logger.Error("Either the db is empty or it cannot be retrieved any SyncJob from database.");
            }

            return null;
        }

        
        public void ApplyHiddenFilesFlagChangeForAllSyncJobs(bool flag)
        {
            _logger.Info("Apply ignore hiddenfiles flag change for all syncJobs. Flag: " + flag);
            var syncJobs = LoadAllSyncJobs();
            if(syncJobs != null)
            {
                // Exceptions from UpdateSyncJob or Publish are not caught. A failure partway
                // leaves earlier jobs saved and announced and later ones unchanged.
                foreach (var syncJob in syncJobs)
                {
                    syncJob.IgnoreHiddenFiles = flag;
                    _dbService.UpdateSyncJob(syncJob);
                    _messageHub.Publish(new NotifyUpdatedSyncJobMessage(syncJob));
                }
            }


        }

        public void ApplyStopJobOnErrorFlagChangeForAllSyncJobs(bool flag)
        {
            _logger.Info("Apply continue job on error flag change for all syncJobs. Flag: " + flag);
            var syncJobs = LoadAllSyncJobs();
            if(syncJobs != null)
            {
                foreach (var syncJob in syncJobs)
                {
                    syncJob.StopJobOnError = flag;
                    _dbService.UpdateSyncJob(syncJob);
                    _messageHub.Publish(new NotifyUpdatedSyncJobMessage(syncJob));
                }
            }

        }

        public void ApplySystemFilesFlagChangeForAllSyncJobs(bool flag)
        {
            _logger.Info("Apply ignore systemfile flag change for all syncJobs. Flag: " + flag);
            var syncJobs = LoadAllSyncJobs();
            if(syncJobs != null)
            {
                foreach (var syncJob in syncJobs)
                {
                    syncJob.IgnoreSystemFiles = flag;
                    _dbService.UpdateSyncJob(syncJob);
                    _messageHub.Publish(new NotifyUpdatedSyncJobMessage(syncJob));
                }
            }

        }

        public void ApplyRecyclebinFlagChangeForAllSyncJobs(bool flag)
        {
            _logger.Info("Apply recyclebin flag change for all syncJobs. Flag: " + flag);
            var syncJobs = LoadAllSyncJobs();
            if(syncJobs != null)
            {
                foreach (var syncJob in syncJobs)
                {
                    // The flag is written to every job even when it already has that value, so
                    // each job is saved and announced again.
                    syncJob.DeleteToRecycleBin = flag;
                    _dbService.UpdateSyncJob(syncJob);
                    _messageHub.Publish(new NotifyUpdatedSyncJobMessage(syncJob));
                }
            }
        }
    }
}
