/*
 * Leaf entry of a device's object tree that also keeps the object's original file name.
 */
namespace DorvoTia.Model.DataTransferObjects.Portable
{
	public class DeviceFile : DeviceObject
	{
		public string FileName { get; private set; }
		public DeviceFile(string id, string name, string fileName) : base(id,name)
		{
			FileName = fileName;
		}
	}
}
