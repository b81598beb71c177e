/*
 * Carries one portable device as Manager fills it: COM handle, connection flag, identity, type,
 * folder tree and a display name.
 */
using System;
using PortableDeviceApiLib;
using PortableDeviceTypesLib;
using PropertyKey = DorvoTia.Model.PortableDevice.PropertyKey;

namespace DorvoTia.Model.DataTransferObjects.Portable
{
	public class Device
	{
		private string _name;

		public const string UnkownDevice = "UnkownDevice";

		public PortableDeviceClass PortableDeviceClass { internal get; set; }
		public bool IsConnected { get; internal set; }
		public string Id { get; internal set; }

		public string Manufacturer { get; internal set; }
		public string Model { get; internal set; }
		public PropertyKey.WPD_DEVICE_TYPES Type { get; internal set; }
		public DeviceFolder Root { get; internal set; }

		public Device()
		{
			// Every Device owns a separate COM instance that Manager opens and closes.
			PortableDeviceClass = new PortableDeviceClass();
		}

		public string Name
		{
			get
			{
				// A blank friendly name falls back to the two identity strings, e.g. Manufacturer
				// "Maker" and Model "X1" give "Maker - X1".
				if(!string.IsNullOrWhiteSpace(_name))
					return _name;

				return string.Format("{0} - {1}", Manufacturer, Model);
			}
			internal set { _name = value; }
		}
	}
}
