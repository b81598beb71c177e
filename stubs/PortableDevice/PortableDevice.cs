// Stand-in for the Windows Portable Devices COM interop assemblies PortableDeviceApiLib and
// PortableDeviceTypesLib (tlbimp of PortableDeviceApi.dll / PortableDeviceTypes.dll). Only the
// members this product calls. No portable device is attached here: the manager lists none, and
// opening a device by id fails as it does for an unknown id.
using System;
using System.Collections.Generic;

namespace PortableDeviceApiLib
{
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }

    public interface PortableDeviceManager
    {
        void RefreshDeviceList();
        void GetDevices(ref string pPnPDeviceIDs, ref uint pcPnPDeviceIDs);
    }

    public class PortableDeviceManagerClass : PortableDeviceManager
    {
        private readonly List<string> _devices = new List<string>();

        public void RefreshDeviceList()
        {
            _devices.Clear();
        }

        /// <summary>
        /// Gives the number of devices and, when asked for at least one, the first id.
        /// </summary>
        public void GetDevices(ref string pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            if (pcPnPDeviceIDs > 0 && _devices.Count > 0)
                pPnPDeviceIDs = _devices[0];
            pcPnPDeviceIDs = (uint)_devices.Count;
        }
    }

    public class PortableDeviceClass
    {
        public void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo)
        {
            throw new KeyNotFoundException("No portable device " + pszPnPDeviceID);
        }

        public void Close()
        {
        }

        public void Content(out IPortableDeviceContent ppContent)
        {
            throw new InvalidOperationException("The portable device is not open");
        }
    }

    public interface IPortableDeviceContent
    {
        void Properties(out IPortableDeviceProperties ppProperties);
        void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppEnum);
    }

    public interface IEnumPortableDeviceObjectIDs
    {
        void Next(uint cObjects, out string pObjIDs, ref uint pcFetched);
    }

    public interface IPortableDeviceProperties
    {
        void GetSupportedProperties(string pszObjectID, out IPortableDeviceKeyCollection ppKeys);
        void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues);
    }

    public interface IPortableDeviceKeyCollection
    {
    }

    public interface IPortableDeviceValues
    {
        void GetStringValue(ref _tagpropertykey key, out string pValue);
        void GetGuidValue(ref _tagpropertykey key, out Guid pValue);
        void GetUnsignedIntegerValue(ref _tagpropertykey key, out uint pValue);
    }
}

namespace PortableDeviceTypesLib
{
    using PortableDeviceApiLib;

    /// <summary>
    /// A property bag; nothing here fills it, so every read finds no value.
    /// </summary>
    public class PortableDeviceValuesClass : IPortableDeviceValues
    {
        private readonly Dictionary<_tagpropertykey, object> _values = new Dictionary<_tagpropertykey, object>();

        private T Get<T>(_tagpropertykey key) => _values.TryGetValue(key, out var value) ? (T)value : throw new KeyNotFoundException("No value for property " + key.pid);

        public void GetStringValue(ref _tagpropertykey key, out string pValue) => pValue = Get<string>(key);
        public void GetGuidValue(ref _tagpropertykey key, out Guid pValue) => pValue = Get<Guid>(key);
        public void GetUnsignedIntegerValue(ref _tagpropertykey key, out uint pValue) => pValue = Get<uint>(key);
    }
}
