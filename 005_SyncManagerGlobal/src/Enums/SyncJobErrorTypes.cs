/*
 * Names the sync job error kinds; NONE comes last, so default(SyncJobErrorTypes) is
 * USB_NOT_FOUND_SOURCE, not NONE.
 */
namespace SyncManager.Global.Enums
{
	public enum SyncJobErrorTypes
	{
        USB_NOT_FOUND_SOURCE,
        USB_NOT_FOUND_TARGET,
        NETWORK_DRIVE_NOT_FOUND_SOURCE,
        NETWORK_DRIVE_NOT_FOUND_TARGET,
        FOLDER_NOT_FOUND_SOURCE,
        FOLDER_NOT_FOUND_TARGET,
        SOURCE_AND_TARGET,
        UNKNOWN_ERROR,
        NONE,
	}
}
