/*
 * Same data as the device-added message: serial number plus partition list reference, stored as
 * passed; the class has no access modifier, so it is internal and usable only within its own
 * assembly.
 */
using System.Collections.Generic;
using TalnoRex.Helpers.Usb;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    class UsbDeviceRemovedMessage : IUsbDeviceRemovedMessage
    {
        public string SerialNumber { get; private set; }
        public List<USBDevicePartition> Partitions { get; private set; }

        public UsbDeviceRemovedMessage(string serial, List<USBDevicePartition> partitions)
        {
            SerialNumber = serial;
            Partitions = partitions;
        }
    }
}
