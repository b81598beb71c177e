/*
 * Stands in for IDbService in tests: each change request is only logged to Calls as the method
 * name followed by the job title or id, while reads come from Jobs or return empty results.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SyncManager.Database;
using SyncManager.Global.Model;

namespace SyncManager.App.Tests
{
    /// <summary>
    /// Keeps the jobs in memory and records what the program asks of the database.
    /// </summary>
    internal class FakeDbService : IDbService
    {
        public readonly List<SyncJob> Jobs = new List<SyncJob>();
        public readonly List<string> Calls = new List<string>();

        public bool IsDatabaseValid() => true;
        public void AddOrUpdateSyncJob(SyncJob syncJob) => Calls.Add("AddOrUpdateSyncJob " + syncJob.Title);
        public void UpdateSyncJob(SyncJob syncJob) => Calls.Add("UpdateSyncJob " + syncJob.Title);
        public void DeleteSyncJob(SyncJob syncJob) => Calls.Add("DeleteSyncJob " + syncJob.Title);
        /// <summary>
        /// Returns a new collection filled from Jobs, so adding to or removing from it leaves Jobs
        /// unchanged.
        /// </summary>
        public ObservableCollection<SyncJob> GetSyncJobs() => new ObservableCollection<SyncJob>(Jobs);
        public ObservableCollection<LogItem> GetLogItems(SyncLog syncLog, int count, int page) => new ObservableCollection<LogItem>();
        public void AddOrUpdateSyncLog(SyncJob syncJob) => Calls.Add("AddOrUpdateSyncLog " + syncJob.Title);
        /// <summary>
        /// A null log gives an entry with nothing after the method name and space.
        /// </summary>
        public void ClearLogsOlderThan3Month(SyncLog log) => Calls.Add("ClearLogsOlderThan3Month " + log?.Id);
        public void RemoveLogItem(long logId) => Calls.Add("RemoveLogItem " + logId);
        /// <summary>
        /// Hands back the log it was given.
        /// </summary>
        public SyncLog GetSyncLog(SyncLog syncLog) => syncLog;
    }
}
