/*
 * Builds a SyncSource from a path, filling in its location, drive type and drive letter. For
 * drives that are neither fixed nor network, it also adds a volume serial found among the USB
 * devices that DeviceHelper reports.
 */
using CytaLin.Commons.Interfaces;
using TalnoRex.Helpers;
using System;
using System.Linq;
using SyncManager.Global.Model;
using TalnoRex.Helpers.Usb;

namespace SyncManager.Global.Helpers
{
    public class SyncSourceHelper
    {
        public static SyncSource GetSyncSource(string path, ICytaLin log)
        {
            var ss = new SyncSource();
            ss.Location = path;
            ss.DriveType = DeviceHelper.GetDriveTypeForPath(path);
            // Takes only the first character, e.g. "E" from "E:\Photos"; an empty path makes
            // First() throw.
            ss.DriveLetter = path.First().ToString();
            if(ss.DriveType != System.IO.DriveType.Fixed && ss.DriveType != System.IO.DriveType.Network)
            {
                ss.VolumeSerialNumber = GetSerial(ss.DriveLetter, log);
            }
            return ss;
        }

        public static string GetSerial(string driveletter, ICytaLin log)
        {
            var devices = DeviceHelper.GetUSBDevices(log);
            if(devices != null && devices.Count > 0)
            {
                foreach(var dev in devices)
                {
                    foreach(var dp in dev.Partitions)
                    {
                        // This is a prefix match, so "E" matches "E:"; the first hit across all
                        // devices wins, and null comes back when nothing matches.
                        if(dp.DriveLetter.StartsWith(driveletter))
                        {
                            return dp.VolumeSerialNumber;
                        }
                    }
                }
            }
            return null;
        }
    }
}
