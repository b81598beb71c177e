namespace SyncManager.Global.Enums
{
	/// <summary>
	/// Storage kinds; Local (a folder) is default, appending keeps existing integer values stable.
	/// </summary>
	public enum SyncSourceType
	{
        Local,
        OneDrive,
        GoogleDrive,
        DropBox
    }
}
