/*
 * Same shape as the listener's removal event: an identifier and its partition list.
 */
using TalnoRex.Helpers.Usb;
using System.Collections.Generic;

namespace SyncManager.Interfaces.Messages
{
    public interface IUsbDeviceRemovedMessage
    {
        string SerialNumber { get; }
        List<USBDevicePartition> Partitions { get; }
    }
}
