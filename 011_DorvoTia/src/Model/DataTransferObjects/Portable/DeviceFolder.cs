/*
 * Folder node of a device's object tree; Files holds only direct children, and IsExploded records
 * whether they were enumerated.
 */
using System.Collections.Generic;

namespace DorvoTia.Model.DataTransferObjects.Portable
{
	public class DeviceFolder : DeviceObject
	{
		public IList<DeviceObject> Files { get; set; }
		public bool IsExploded { get; internal set; }

		public DeviceFolder(string id, string name) : base(id,name)
		{
			Files = new List<DeviceObject>();
		}
	}
}
