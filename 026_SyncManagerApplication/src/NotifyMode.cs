/*
 * Notification policies: never notify, notify only on problems, or always notify.
 */
namespace SyncManager.Application;

public enum NotifyMode
{
    Never = 0,
    OnProblems = 1,
    Always = 2,
}
