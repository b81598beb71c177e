namespace SyncManager.Interfaces.Messages
{
    /// <summary>
    /// Asks for every running sync job to stop, for example when the application ends.
    /// </summary>
    public interface IStopAllSyncJobsMessage
    {
    }
}
