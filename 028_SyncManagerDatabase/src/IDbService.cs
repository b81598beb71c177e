using System.Collections.ObjectModel;
using SyncManager.Global.Model;

namespace SyncManager.Database
{
	/// <summary>
	/// Defines database operations for sync jobs and logs.
	/// </summary>
	public interface IDbService
	{
		/// <summary>
		/// Checks whether the database can be opened and its version is supported.
		/// </summary>
		bool IsDatabaseValid();

		/// <summary>
		/// Adds or updates a sync job in the database.
		/// </summary>
		/// <param name="syncJob">Sync job to save.</param>
		void AddOrUpdateSyncJob(SyncJob syncJob);

		/// <summary>
		/// Updates an existing sync job.
		/// </summary>
		/// <param name="syncJob">Sync job to update.</param>
		void UpdateSyncJob(SyncJob syncJob);

		/// <summary>
		/// Deletes a sync job from the database.
		/// </summary>
		/// <param name="syncJob">Sync job to delete.</param>
		void DeleteSyncJob(SyncJob syncJob);

		/// <summary>
		/// Retrieves all sync jobs from the database.
		/// </summary>
		/// <returns>An observable collection of sync jobs.</returns>
		ObservableCollection<SyncJob> GetSyncJobs();

		/// <summary>
		/// Gets log items for a specific sync log with pagination.
		/// </summary>
		/// <param name="syncLog">Sync log metadata.</param>
		/// <param name="count">Number of log items to retrieve.</param>
		/// <param name="page">Page number.</param>
		/// <returns>An observable collection of log items.</returns>
		ObservableCollection<LogItem> GetLogItems(SyncLog syncLog, int count, int page);

		/// <summary>
		/// Adds or updates a sync log in the database.
		/// </summary>
		/// <param name="syncJob">Sync job associated with the log.</param>
		void AddOrUpdateSyncLog(SyncJob syncJob);

		/// <summary>
		/// Deletes logs older than three months for a specific sync log.
		/// </summary>
		/// <param name="log">Sync log metadata.</param>
		void ClearLogsOlderThan3Month(SyncLog log);

		/// <summary>
		/// Removes a log item by its unique identifier.
		/// </summary>
		/// <param name="logId">ID of the log to remove.</param>
		void RemoveLogItem(long logId);

		/// <summary>
		/// Retrieves sync log metadata from the database.
		/// </summary>
		/// <param name="syncLog">Sync log identifier to retrieve.</param>
		/// <returns>Sync log metadata.</returns>
		SyncLog GetSyncLog(SyncLog syncLog);
	}
}
