/*
 * Keeps one SyncManager per job id in a concurrent map and exposes job control plus folder
 * helpers. Starting a job first stops and removes any manager under the same id, then registers a
 * new one and runs it. Stopping removes the entry and signals that manager. Replica-id calls pass
 * straight to FolderIdApi.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using TalnoRex.Model;
using TalnoRex.Model.DataTransferObject;

namespace TalnoRex
{
    public static class Api
    {
        private static readonly ConcurrentDictionary<ulong, SyncManager> Manager = new ConcurrentDictionary<ulong, SyncManager>();

        public static async Task<bool> StartJob(SyncJob syncJob)
        {
            await StopJob(syncJob.Id);
            var tmpSyncManager = new SyncManager(syncJob);
            // If TryAdd loses to a concurrent start of the same id, Start is skipped and false is
            // returned; otherwise the result waits for the whole run to end.
            return Manager.TryAdd(syncJob.Id, tmpSyncManager) && await tmpSyncManager.Start();
        }

        public static async Task<bool> StopJob(ulong id)
        {
            return await Task.Factory.StartNew(() =>
            {
                if (!CanStopJob(id)) return false;
                SyncManager tmp;
                if (!Manager.TryRemove(id, out tmp)) return false;
                tmp?.Stop();
                return true;
            });
        }

        public static bool CanStopJob(ulong id)
        {
            return Manager.ContainsKey(id);
        }

        public static Guid CreateOrGetReplicaId(string folderPath)
        {
            return Model.Api.FolderIdApi.CreateOrGetReplicaId(folderPath);
        }

        public static Guid GetReplicaId(string folderPath)
        {
            return Model.Api.FolderIdApi.GetReplicaId(folderPath);
        }

        public static bool IsFolderEmpty(string folderPath)
        {
            if (ZetaLongPaths.ZlpIOHelper.GetDirectories(folderPath, "*").Length > 0)
                return false;
            // True only when there are no subdirectories and exactly one file.
            if (ZetaLongPaths.ZlpIOHelper.GetFiles(folderPath, "*.*").Length != 1)
                return false;
            return true;
        }
    }
}
