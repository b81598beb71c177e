/*
 * Lists USB disk drives through WMI. Each Win32_DiskDrive with a USB interface becomes a
 * USBDevice, and two association queries walk from the drive to its partitions and from each
 * partition to its logical disks. A drive's AccumulatedSerial joins its own serial with every
 * volume serial found. Errors are logged and not thrown, so callers may get a partial list.
 * GetDriveTypeForPath maps a drive letter or path to a DriveType.
 */
using CytaLin.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace TalnoRex.Helpers.Usb
{
    /// <summary>
    /// One physical USB disk and the logical disks reached through its partitions.
    /// </summary>
    public class USBDevice
    {
        public string SerialNumber;
        public string AccumulatedSerial; // Will consist of all serial numbers combined: Own SerialNumber + Partitions VolumeSerialNumber
        public List<USBDevicePartition> Partitions = new List<USBDevicePartition>();
    }

    /// <summary>
    /// One logical disk on a USB device; either field stays null when WMI reports no value.
    /// </summary>
    public class USBDevicePartition
    {
        public string DriveLetter;
        public string VolumeSerialNumber;
    }


}

namespace TalnoRex.Helpers
{
    public class DeviceHelper
    {
        /// <summary>
        /// Lists the USB disk drives attached to the system with their partitions.
        /// </summary>
        public static List<Usb.USBDevice> GetUSBDevices(ICytaLin log)
        {
            // Returned on every path, so the result may be empty or partial but is never null.
            var result = new List<Usb.USBDevice>();
            ManagementObjectCollection collection = null;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"select * from Win32_DiskDrive where InterfaceType='USB'");
                collection = searcher.Get();
            }
            catch (Exception exc)
            {
                log.Error($"{exc.GetType()}: {exc.Message}");
                log.Error(": was not able to get collection of USB Disk Drives via wmi. Will return empty list of usb devices");
                return result;
            }

            try
            {

                foreach (var device in collection)
                {
                    try
                    {
                        Usb.USBDevice d = new Usb.USBDevice();
                        // ToString on a missing SerialNumber throws before the device is added, so
                        // the catch below skips that drive.
                        d.SerialNumber = device["SerialNumber"].ToString();
                        if (!string.IsNullOrEmpty(d.SerialNumber))
                        {
                            d.AccumulatedSerial = d.SerialNumber;
                        }
                        // Added before its partitions are read, so a failure in the association
                        // queries leaves the device in the result with the partitions gathered so
                        // far.
                        result.Add(d);
                        var diskChildCollection = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + device["DeviceID"]?.ToString() + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");

                        foreach (var diskChild in diskChildCollection.Get())
                        {
                            var logicalDisk = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + diskChild["DeviceID"]?.ToString() + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");

                            foreach (var logical in logicalDisk.Get())
                            {
                                var partition = new Usb.USBDevicePartition();
                                if (logical["Name"] != null)
                                {
                                    partition.DriveLetter = logical["Name"].ToString();
                                }
                                if (logical["VolumeSerialNumber"] != null)
                                {
                                    partition.VolumeSerialNumber = logical["VolumeSerialNumber"].ToString();
                                    if (!string.IsNullOrEmpty(partition.VolumeSerialNumber))
                                    {
                                        // Example: serial "ABC" with volumes "1234" and "5678"
                                        // gives "ABC12345678"; if the drive serial was empty,
                                        // accumulation starts from null and yields just the volume
                                        // serials.
                                        d.AccumulatedSerial += partition.VolumeSerialNumber;
                                    }
                                }

                                d.Partitions.Add(partition);
                            }

                        }
                    }
                    catch (Exception exc)
                    {
                        log.Error($"{exc.GetType()}: {exc.Message}");
                        log.Info($"Skip this drive.");

                    }
                }
                return result;
            }
            catch (Exception exc)
            {
                log.Error($"{exc.GetType()}: {exc.Message}");
                return result;
            }
        }






        /// <summary>
        /// returns the drive type for the drive letter a path points to
        /// </summary>
        /// <param name="path">path to get drive type from</param>
        /// <see cref="DriveType"/>
        /// <returns>drivetype a path points to</returns>
        public static DriveType GetDriveTypeForPath(string path)
        {
            if (path == null)
            {
                return DriveType.Unknown;
            }

            //just the drive letter is given
            if (path.Length < 3)
            {
                int tmpint = 0;
                // A single non-digit character such as "c" becomes "c:\"; any other input shorter
                // than three characters, such as "C:" or "5", is Unknown.
                if (path.Length == 1 && !int.TryParse(path, out tmpint))
                {
                    path += ":\\";
                }
                else
                {
                    return DriveType.Unknown;
                }
            }


            var drives = DriveInfo.GetDrives();

            foreach (DriveInfo drive in drives)
            {
                // Compares the first three characters, ignoring case, with names like "C:\", so
                // "c:\temp" matches drive C.
                if (drive.Name.ToLower() == path.Substring(0, 3).ToLower())
                {
                    return drive.DriveType;
                }
            }

            // UNC paths match no drive letter and are reported as Network without checking the
            // share.
            if (path.StartsWith(@"\\"))
            {
                return DriveType.Network;
            }
            return DriveType.Unknown;


        }

    }
}
