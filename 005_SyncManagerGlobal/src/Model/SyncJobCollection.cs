/*
 * Holds all sync jobs in an observable list, together with a last-change time and a database
 * version string.
 */
using System;
using System.Collections.ObjectModel;

namespace SyncManager.Global.Model
{
    public class SyncJobCollection
    {
        #region Props
        public DateTime LastChange { get; set; }
        public string DbVersion { get; set; }
        public ObservableCollection<SyncJob> SyncJobs { get; set; }
        #endregion Props
    }
}
