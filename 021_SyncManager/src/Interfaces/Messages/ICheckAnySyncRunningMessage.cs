/*
 * Read-only message contract pairing a SyncJob with a running flag.
 */
using CytaLin.Commons.Interfaces;
using SyncManager.Global.Model;

namespace SyncManager.Interfaces.Messages
{
    public interface ICheckAnySyncRunningMessage
    {
        SyncJob SyncJob { get; }
        bool IsRunning { get; }
    }
}
