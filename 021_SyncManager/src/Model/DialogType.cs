/*
 * Four dialog kinds; Info is the default value, zero.
 */
namespace SyncManager.Model
{
    public enum DialogType
    {
        Info,
        Success,
        Error,
        Request
    }
}
