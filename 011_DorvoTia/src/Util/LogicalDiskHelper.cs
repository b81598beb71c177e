using System.Management;
using DorvoTia.Model;

namespace DorvoTia.Util
{
	public static class LogicalDiskHelper
	{
		/// <summary>
		/// Makes a value object of a Win32_LogicalDisk instance; null for any other object.
		/// </summary>
		public static LogicalDiskVo CreateLogicalDiskVo(ManagementBaseObject disk)
		{
			if (disk == null || disk.ClassPath.ClassName != "Win32_LogicalDisk")
				return null;

			return new LogicalDiskVo
			{
				Name = disk["Name"] as string,
				VolumeName = disk["VolumeName"] as string,
				VolumeSerialNumber = disk["VolumeSerialNumber"] as string,
				FileSystem = disk["FileSystem"] as string,
				DriveType = System.Convert.ToUInt32(disk["DriveType"] ?? 0u)
			};
		}
	}
}
