namespace SyncManager.Interfaces.Services
{
    /// <summary>
    /// Removes old log items after sync runs; it works through the messages it subscribes to.
    /// </summary>
    public interface ICleanupService
    {
    }
}
