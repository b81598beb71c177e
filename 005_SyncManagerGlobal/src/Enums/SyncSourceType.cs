namespace SyncManager.Global.Enums
{
	/// <summary>
	/// Storage kinds; Folder is default, appending keeps existing integer values stable.
	/// </summary>
	public enum SyncSourceType
	{
        Folder,
        OneDrive,
        GoogleDrive,
        DropBox
    }
}
