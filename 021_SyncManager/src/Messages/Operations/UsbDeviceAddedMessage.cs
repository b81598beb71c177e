/*
 * Describes a USB device by serial number and partition list, both set in the constructor; the
 * list reference is stored as passed, so later changes the caller makes to that list are visible
 * through this message.
 */
using System.Collections.Generic;
using TalnoRex.Helpers.Usb;
using SyncManager.Interfaces.Messages;

namespace SyncManager.Messages.Operations
{
    public class UsbDeviceAddedMessage : IUsbDeviceAddedMessage
    {
        public string SerialNumber { get; private set; }
        public List<USBDevicePartition> Partitions { get; private set; }

        public UsbDeviceAddedMessage(string serial, List<USBDevicePartition> partitions)
        {
            SerialNumber = serial;
            Partitions = partitions;
        }
    }
}
