/*
 * Contract for showing a titled message at a given severity.
 */
namespace SyncManager.Application;

public interface INotificationService
{
    void Notify(string title, string message, NotificationLevel level);
}
