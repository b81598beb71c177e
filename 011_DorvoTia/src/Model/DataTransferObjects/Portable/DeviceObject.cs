/*
 * Common base for device tree entries, holding the device object ID and display name.
 */
namespace DorvoTia.Model.DataTransferObjects.Portable
{
	public abstract class DeviceObject
	{
		public string Id { get; private set; }
		public string Name { get; private set; }

		protected DeviceObject(string id, string name)
		{
			Id = id;
			Name = name;
		}
	}
}
