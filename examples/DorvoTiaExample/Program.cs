// Example: DorvoTia's device and volume helpers on this machine. Usage: DorvoTiaExample.exe [file]
// Lists portable devices (none without Windows Portable Devices), gives the file's volume, sets its
// time back one day, tries a shadow copy of its volume and starts the logical-disk monitor (WMI).
using System;
using System.IO;
using DorvoTia.Model.PortableDevice;
using DorvoTia.ModelView;
using DorvoTia.ShadowCopy;
using DorvoTia.Util;

namespace DorvoTiaExample
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var manager = new Manager();
            manager.RefreshDevices();
            Console.WriteLine("Portable devices: " + manager.Devices.Count);
            foreach (var device in manager.Devices.Values)
                Console.WriteLine("  " + device.Name + " (" + device.Root?.Files?.Count + " entries)");

            var file = args.Length > 0 ? args[0] : Path.GetTempFileName();
            Console.WriteLine("Volume of " + file + ": " + PathUtil.GetVolume(file));

            using (var stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite))
                FileHelper.UpdateFileTime(stream.SafeFileHandle, DateTime.Now.AddDays(-1));
            Console.WriteLine("Last write time now: " + File.GetLastWriteTime(file));

            using (var backup = new AlphaVssBackup())
            {
                try
                {
                    backup.Setup(PathUtil.GetVolume(file));
                    Console.WriteLine("Snapshot path: " + backup.GetSnapshotPath(Path.GetFullPath(file)));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("No shadow copy: " + ex.Message);
                }
            }

            try
            {
                var monitor = new LogicalDiskMonitor();
                monitor.Start();
                Console.WriteLine("Logical disks: " + monitor.LogicalDisks.Count);
                monitor.Stop();
            }
            catch (Exception ex)
            {
                Console.WriteLine("No logical-disk monitor (WMI): " + ex.GetType().Name);
            }

            if (args.Length == 0)
                File.Delete(file);
        }
    }
}
