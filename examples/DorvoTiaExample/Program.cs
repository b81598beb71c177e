using System;
using System.Threading;
using DorvoTia.Model;
using DorvoTia.Model.PortableDevice;
using DorvoTia.ModelView;
using DorvoTia.ShadowCopy;
using DorvoTia.Util;

namespace DorvoTiaExample
{
	/// <summary>
	/// Lists portable devices with their top folder, watches logical disks for a few seconds and
	/// tries a shadow copy of the volume of the given path (default: the current folder).
	/// </summary>
	internal static class Program
	{
		private static void Main(string[] args)
		{
			var path = args.Length > 0 ? args[0] : Environment.CurrentDirectory;

			var manager = new Manager();
			manager.RefreshDevices();
			Console.WriteLine("Portable devices: " + manager.Devices.Count);
			foreach (var device in manager.Devices.Values)
				Console.WriteLine("  " + device.Name + " (" + device.Type + "), " + device.Root.Files.Count + " objects");

			try
			{
				var monitor = new LogicalDiskMonitor();
				monitor.Start();
				foreach (LogicalDiskVo disk in monitor.LogicalDisks)
					Console.WriteLine("Logical disk " + disk.Name + " " + disk.FileSystem + " " + disk.VolumeName);
				Thread.Sleep(5000);
				monitor.Stop();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Logical disk monitor: " + ex.GetType().Name + " " + ex.Message);
			}

			var volume = PathUtil.GetVolume(path);
			using (var backup = new AlphaVssBackup())
			{
				try
				{
					backup.Setup(volume);
					Console.WriteLine("Snapshot of " + backup.GetSnapShotVolume() + ": " + backup.GetSnapshotPath(path));
				}
				catch (Exception ex)
				{
					Console.WriteLine("Shadow copy of " + volume + ": " + ex.Message);
				}
			}
		}
	}
}
