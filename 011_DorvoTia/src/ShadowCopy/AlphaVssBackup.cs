using System;
using Alphaleonis.Win32.Vss;

namespace DorvoTia.ShadowCopy
{
	/// <summary>
	/// One shadow copy of one volume, made by the Volume Shadow Copy Service and deleted on Dispose.
	/// </summary>
	public class AlphaVssBackup : IDisposable
	{
		private IVssBackupComponents _backup;
		private Guid _snapshotSetId;
		private string _volume;
		private string _snapshotDevice;

		/// <summary>
		/// Takes a snapshot of the volume, given by its root such as "C:\".
		/// </summary>
		public void Setup(string volume)
		{
			_backup = VssUtils.LoadImplementation().CreateVssBackupComponents();
			_backup.InitializeForBackup(null);
			_backup.SetContext(VssSnapshotContext.Backup);
			_backup.SetBackupState(false, true, VssBackupType.Full, false);
			_backup.GatherWriterMetadata();

			_snapshotSetId = _backup.StartSnapshotSet();
			var snapshotId = _backup.AddToSnapshotSet(volume, Guid.Empty);
			_backup.PrepareForBackup();
			_backup.DoSnapshotSet();

			_snapshotDevice = _backup.GetSnapshotProperties(snapshotId).SnapshotDeviceObject;
			_volume = volume;
		}

		/// <summary>
		/// The volume the snapshot was taken of; null before Setup succeeded.
		/// </summary>
		public string GetSnapShotVolume()
		{
			return _volume;
		}

		/// <summary>
		/// The path of the file inside the snapshot, for example
		/// "\\?\GLOBALROOT\Device\HarddiskVolumeShadowCopy3\data\a.txt" for "C:\data\a.txt".
		/// </summary>
		public string GetSnapshotPath(string path)
		{
			if (_snapshotDevice == null)
				throw new InvalidOperationException("No snapshot has been taken.");

			return _snapshotDevice.TrimEnd('\\') + "\\" + path.Substring(_volume.Length).TrimStart('\\');
		}

		public void Dispose()
		{
			if (_backup == null)
				return;

			try
			{
				if (_snapshotDevice != null)
				{
					_backup.BackupComplete();
					_backup.DeleteSnapshotSet(_snapshotSetId, true);
				}
			}
			finally
			{
				_backup.Dispose();
				_backup = null;
				_snapshotDevice = null;
				_volume = null;
			}
		}
	}
}
