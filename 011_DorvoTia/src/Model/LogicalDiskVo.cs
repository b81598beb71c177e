namespace DorvoTia.Model
{
	/// <summary>
	/// A logical disk as Win32_LogicalDisk tells it; DriveType 2 is removable, 3 local, 4 network.
	/// </summary>
	public class LogicalDiskVo
	{
		public string Name { get; set; }
		public string VolumeName { get; set; }
		public string VolumeSerialNumber { get; set; }
		public string FileSystem { get; set; }
		public uint DriveType { get; set; }
	}
}
