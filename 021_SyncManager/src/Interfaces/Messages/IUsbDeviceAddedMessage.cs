/*
 * Same shape as the listener's device event: an identifier and its partition list.
 */
using TalnoRex.Helpers.Usb;
using System.Collections.Generic;

namespace SyncManager.Interfaces.Messages
{
    public interface IUsbDeviceAddedMessage
    {
        string SerialNumber { get; }
        List<USBDevicePartition> Partitions { get; }
    }
}
