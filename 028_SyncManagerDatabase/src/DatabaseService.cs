/*
 * Wraps a DatabaseManager bound to a SQLite file in the application's local data folder, opening a
 * fresh connection for each call and disposing it when the call ends. Most operations take a
 * shared static lock and catch every exception, logging it and returning null or nothing instead
 * of throwing. IsDatabaseValid, AddOrUpdateSyncLog and RemoveLogItem run without the lock, and the
 * last two have no catch, so their exceptions reach the caller.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using AlbeLix.Helper;
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;
using SyncManager.Global.Model;

namespace SyncManager.Database
{
	/// <summary>
	/// Database service to handle all database operations related to sync jobs.
	/// </summary>
	public class DatabaseService : IDbService
	{
		/// <summary>
		/// Lock object used to synchronize access to the database.
		/// </summary>
		protected static readonly object Lock = new object();

		private readonly DatabaseManager _dbManager;
		private readonly ICytaLin _log;

		/// <summary>
		/// Initializes a new instance of <see cref="DatabaseService"/>.
		/// </summary>
		/// <param name="log">Logger instance.</param>
		/// <param name="appInfo">Application information.</param>
		public DatabaseService(ICytaLin log, AppInformation appInfo)
		{
			_log = log;
			var dbPath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo), "SyncManager.sqlite");
			_dbManager = new DatabaseManager(dbPath, _log);
		}

		/// <inheritdoc />
		public bool IsDatabaseValid()
		{
			try
			{
				using (var conn = _dbManager.Connect())
				{
					// The stored version is read from the general info table; a failed read or
					// conversion lands in the catch and yields false.
					var dbVersion = Convert.ToInt32(_dbManager.GetGeneralInfo(DatabaseManager.GENERAL_INFO_VERSION_KEY, conn));
					// Only a version newer than the supported one is rejected: stored 3 with
					// current 2 returns false, while stored 1 or 2 returns true.
					if (dbVersion > DatabaseManager.CURRENT_DATABASE_VERSION) return false;
				}
			}
			catch (Exception ex)
			{
				_log.Error("Error validating database.", ex);
				return false;
			}

			return true;
		}

		/// <inheritdoc />
		public ObservableCollection<SyncJob> GetSyncJobs()
		{
			lock (Lock)
			{
				try
				{
					var collection = _dbManager.LoadSyncJobs();
					// A null result from LoadSyncJobs becomes an empty collection, but an
					// exception returns null, so callers must handle both.
					return collection != null ? collection.SyncJobs : new ObservableCollection<SyncJob>();
				}
				catch (Exception ex)
				{
					_log.Error("Error getting sync jobs.", ex);
					return null;
				}
			}
		}

		/// <inheritdoc />
		public void ClearLogsOlderThan3Month(SyncLog log)
		{
			lock (Lock)
			{
				try
				{
					using (var conn = _dbManager.Connect()) _dbManager.ClearLogsOlderThan3Month(log, conn);
				}
				catch (Exception ex)
				{
					_log.Error("Error purging old logs.", ex);
				}
			}
		}

		/// <inheritdoc />
		public void AddOrUpdateSyncJob(SyncJob syncJob)
		{
			lock (Lock)
			{
				try
				{
					using (var conn = _dbManager.Connect()) _dbManager.AddUpdateSyncJob(syncJob, conn);
				}
				catch (Exception ex)
				{
					_log.Error($"Error adding/updating sync job '{syncJob?.Title}'.", ex);
				}
			}
		}

		/// <inheritdoc />
		public void UpdateSyncJob(SyncJob syncJob)
		{
			lock (Lock)
			{
				try
				{
					// Calls the same manager method as AddOrUpdateSyncJob; only the logged message
					// differs.
					using (var conn = _dbManager.Connect()) _dbManager.AddUpdateSyncJob(syncJob, conn);
				}
				catch (Exception ex)
				{
					_log.Error($"Error updating sync job '{syncJob?.Title}'.", ex);
				}
			}
		}

		/// <inheritdoc />
		public void DeleteSyncJob(SyncJob syncJob)
		{
			lock (Lock)
			{
				try
				{
					using (var conn = _dbManager.Connect()) _dbManager.DeleteSyncJob(syncJob, conn);
				}
				catch (Exception ex)
				{
					_log.Error($"Error deleting sync job '{syncJob?.Title}'.", ex);
				}
			}
		}

		/// <inheritdoc />
		public ObservableCollection<LogItem> GetLogItems(SyncLog syncLog, int count, int page)
		{
			lock (Lock)
			{
				try
				{
					using (var conn = _dbManager.Connect()) return _dbManager.GetLogs(syncLog, count, page, conn);
				}
				catch (Exception ex)
				{
					_log.Error("Error getting log items.", ex);
					return null;
				}
			}
		}

		/// <inheritdoc />
		public SyncLog GetSyncLog(SyncLog syncLog)
		{
			lock (Lock)
			{
				try
				{
					// syncLog.Id is read inside the try, so a null argument is logged and null is
					// returned.
					using (var conn = _dbManager.Connect()) return _dbManager.GetSyncLog(syncLog.Id, conn);
				}
				catch (Exception ex)
				{
					_log.Error("Error getting sync log.", ex);
					return null;
				}
			}
		}

		/// <inheritdoc />
		public void AddOrUpdateSyncLog(SyncJob syncJob)
		{
			// LastSync is stamped with local time before the write, so the saved record carries
			// this call's time.
			syncJob.SyncLog.LastSync = DateTime.Now;
			using (var conn = _dbManager.Connect()) _dbManager.AddUpdateSyncLog(syncJob, conn);
		}

		/// <inheritdoc />
		public void RemoveLogItem(long logId)
		{
			using (var conn = _dbManager.Connect()) _dbManager.RemoveLogItem(logId, conn);
		}
	}
}
