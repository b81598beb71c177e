/*
 * Holds the WPD property keys this program reads, each pairing a property set GUID with a property
 * ID, plus the device type values read through WPD_DEVICE_TYPE.
 */
using System;
using PortableDeviceApiLib;

namespace DorvoTia.Model.PortableDevice
{
	public static class PropertyKey
	{
		/// <summary>
		/// Must stay above the keys that use it, because static field initializers run in text
		/// order.
		/// </summary>
		private static Guid WPD_OBJECT = new Guid(0xEF6B490D, 0x5CD8, 0x437A, 0xAF, 0xFC, 0xDA, 0x8B,
			0x60, 0xEE, 0x4A, 0x3C); // WPD_OBJECT {EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C}

		private static Guid WPD_DEVICE = new Guid(0x26D4979A, 0xE643, 0x4626, 0x9E, 0x2B, 0x73, 0x6D, 0xC0,
			0xC9, 0x2F, 0xDC); // WPD_DEVICE {26D4979A-E643-4626-9E2B-736DC0C92FDC}        

		/// <summary>
		/// These keys are static but not readonly because the COM calls in Manager take them by
		/// ref.
		/// </summary>
		public static _tagpropertykey WPD_OBJECT_NAME = new _tagpropertykey
		{
			fmtid = WPD_OBJECT,
			pid = 4
		};
		public static _tagpropertykey WPD_OBJECT_ID = new _tagpropertykey {fmtid = WPD_OBJECT, pid = 7};
		public static _tagpropertykey WPD_OBJECT_SIZE = new _tagpropertykey {fmtid = WPD_OBJECT, pid = 11};
		public static _tagpropertykey WPD_OBJECT_ORIGINAL_FILE_NAME = new _tagpropertykey
		{
			fmtid = WPD_OBJECT,
			pid = 12
		};

		public static _tagpropertykey WPD_DEVICE_MANUFACTURER = new _tagpropertykey {fmtid = WPD_DEVICE, pid = 7};
		public static _tagpropertykey WPD_DEVICE_MODEL = new _tagpropertykey {fmtid = WPD_DEVICE, pid = 8};
		public static _tagpropertykey WPD_DEVICE_FRIENDLY_NAME = new _tagpropertykey {fmtid = WPD_DEVICE, pid = 12};

		//Device type
		public static _tagpropertykey WPD_DEVICE_TYPE = new _tagpropertykey {fmtid = WPD_DEVICE, pid = 15};

		/// <summary>
		/// Manager casts the unsigned WPD_DEVICE_TYPE value to this enum, so 3 reads as
		/// WPD_DEVICE_TYPE_PHONE.
		/// </summary>
		public enum WPD_DEVICE_TYPES
		{
			WPD_DEVICE_TYPE_GENERIC = 0,
			WPD_DEVICE_TYPE_CAMERA = 1,
			WPD_DEVICE_TYPE_MEDIA_PLAYER = 2,
			WPD_DEVICE_TYPE_PHONE = 3,
			WPD_DEVICE_TYPE_VIDEO = 4,
			WPD_DEVICE_TYPE_PERSONAL_INFORMATION_MANAGER = 5,
			WPD_DEVICE_TYPE_AUDIO_RECORDER = 6
		}
	}
}
