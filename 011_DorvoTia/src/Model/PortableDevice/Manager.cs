/*
 * Finds portable devices through the Windows Portable Devices COM API, opens each one and lists
 * what sits under its root. RefreshDevices fetches the current device IDs and replaces each
 * Devices entry with a fresh Device. It then opens that device, which also reads its name,
 * manufacturer, model and type, and enumerates the root's children into a DeviceFolder. The device
 * must be open before Content is called on it.
 */
using System.Collections.Generic;
using DorvoTia.Model.DataTransferObjects.Portable;
using PortableDeviceApiLib;

namespace DorvoTia.Model.PortableDevice
{
	public class Manager
	{
		private readonly PortableDeviceManager _deviceManager;
		public Dictionary<string, Device> Devices { get; set; }

		public Manager()
		{
			_deviceManager = new PortableDeviceManagerClass();
			Devices = new Dictionary<string, Device>();
		}

		public void RefreshDevices()
		{
			_deviceManager.RefreshDeviceList();

			// The count written back by this call sizes the array that the second call fills from
			// ids[0].
			uint count = 1;
			string firstId = null;
			_deviceManager.GetDevices(ref firstId, ref count);

			// Only zero devices returns early, leaving existing entries untouched.
			if (count <= 0)
			{
				return;
			}

			var ids = new string[count];
			_deviceManager.GetDevices(ref ids[0], ref count);

			// Known IDs are closed and replaced, so earlier Root and name are dropped; IDs no
			// longer reported stay in Devices.
			foreach (var id in ids)
			{
				if (Devices.TryGetValue(id, out var previous))
				{
					DisconnectDevice(previous);
				}
				Devices[id] = new Device {Id = id};

				ConnectDevice(Devices[id]);
				// DEVICE is the root object ID, also read in CreateDeviceName.
				var root = new DeviceFolder("DEVICE", "DEVICE");

				IPortableDeviceContent content;
				Devices[id].PortableDeviceClass.Content(out content);
				// Only direct children are read; subfolders keep empty Files and IsExploded false.
				ExplodeFolder(ref content, root);

				Devices[id].Root = root;
			}
		}

		private static void ConnectDevice(Device device)
		{
			if (device.IsConnected)
			{
				return;
			}

			var values = (IPortableDeviceValues) new PortableDeviceTypesLib.PortableDeviceValuesClass();
			device.PortableDeviceClass.Open(device.Id, values);
			device.IsConnected = true;

			CreateDeviceName(device);
		}

		public static void DisconnectDevice(Device device)
		{
			if (!device.IsConnected)
			{
				return;
			}

			device.PortableDeviceClass.Close();
			device.IsConnected = false;
		}

		/// <summary>
		/// Fetches one ID per Next call until a call returns none, so an empty folder still ends
		/// with IsExploded set.
		/// </summary>
		private static void ExplodeFolder(ref IPortableDeviceContent content, DeviceFolder parent)
		{
			IPortableDeviceProperties properties;
			content.Properties(out properties);

			IEnumPortableDeviceObjectIDs enumObjectIds;
			content.EnumObjects(0, parent.Id, null, out enumObjectIds);

			uint fetchedCount = 0;
			do
			{
				string objectId;
				enumObjectIds.Next(1, out objectId, ref fetchedCount);
				if (fetchedCount > 0)
				{
					var portableDeviceObject = WrapObject(properties, objectId);
					parent.Files.Add(portableDeviceObject);
				}
			} while (fetchedCount > 0);

			parent.IsExploded = true;
		}

		/// <summary>
		/// Reads every supported property of the object; folders and functional objects become
		/// DeviceFolder, anything else becomes DeviceFile with its original file name.
		/// </summary>
		private static DeviceObject WrapObject(IPortableDeviceProperties properties, string objectId)
		{
			IPortableDeviceKeyCollection propertiesToRead;
			properties.GetSupportedProperties(objectId, out propertiesToRead);

			IPortableDeviceValues objectProperties;
			properties.GetValues(objectId, propertiesToRead, out objectProperties);
			objectProperties.GetStringValue(ref PropertyKey.WPD_OBJECT_NAME, out var name);

			objectProperties.GetGuidValue(ref PropertyKey.WPD_OBJECT_ID, out var contentType);

			if (contentType == PortableDeviceGuid.WPD_CONTENT_TYPE_FOLDER ||
				contentType == PortableDeviceGuid.WPD_CONTENT_TYPE_FUNCTIONAL_OBJECT)
			{
				return new DeviceFolder(objectId, name);
			}

			objectProperties.GetStringValue(ref PropertyKey.WPD_OBJECT_ORIGINAL_FILE_NAME, out var originalFileName);
			return new DeviceFile(objectId, name, originalFileName);
		}

		/// <summary>
		/// Reads the DEVICE object's values with no key list and copies its identity onto the
		/// device; a type outside 0 to 6 stays an unnamed enum value.
		/// </summary>
		private static void CreateDeviceName(Device device)
		{
			IPortableDeviceContent content;
			device.PortableDeviceClass.Content(out content);

			IPortableDeviceProperties properties;
			content.Properties(out properties);

			IPortableDeviceValues objectProperties;
			properties.GetValues("DEVICE", null, out objectProperties);

			objectProperties.GetStringValue(ref PropertyKey.WPD_DEVICE_FRIENDLY_NAME, out var friendlyName);
			device.Name = friendlyName;

			objectProperties.GetStringValue(ref PropertyKey.WPD_DEVICE_MANUFACTURER, out var manufacturer);
			device.Manufacturer = manufacturer;

			objectProperties.GetStringValue(ref PropertyKey.WPD_DEVICE_MODEL, out var model);
			device.Model = model;

			objectProperties.GetUnsignedIntegerValue(ref PropertyKey.WPD_DEVICE_TYPE, out var type);
			device.Type = (PropertyKey.WPD_DEVICE_TYPES)type;
		}
	}
}
