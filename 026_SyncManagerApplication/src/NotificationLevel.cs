/*
 * Severity levels for notifications: information, warning, and error.
 */
namespace SyncManager.Application;

public enum NotificationLevel
{
    Info = 0,
    Warning = 1,
    Error = 2,
}
