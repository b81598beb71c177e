/*
 * Stores sync jobs, their source connections, the two sources of each connection, and their sync
 * logs and log items in a SQLite file, and reads them back into model objects. Connect opens the
 * file and either creates the schema for a new file or adds missing columns to an existing one.
 * LoadSyncJobs opens and closes its own connection, while the other read and write methods work on
 * a connection the caller has opened. Rows are keyed by Guid strings, dates are stored as ISO 8601
 * text and enums as their names. Most write methods also refresh the LastChanged entry in the
 * GeneralInfo key/value table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using CytaLin.Commons.Interfaces;
using SyncManager.Global.Enums;
using SyncManager.Global.Model;

namespace SyncManager.Database
{
    /// <summary>
    /// Holds only the database path and a logger, so every query runs on a connection passed in or
    /// opened by Connect; no connection is cached between calls.
    /// </summary>
    internal class DatabaseManager
    {
        /// <summary>
        /// Receives the fatal entry from Connect and the error entries from the write and cleanup
        /// methods that catch their own exceptions.
        /// </summary>
        private readonly ICytaLin _log;
        /// <summary>
        /// A null or whitespace path makes Connect fall back to "database.sqlite" in the current
        /// working directory.
        /// </summary>
        private readonly string _dbPath;

        internal DatabaseManager(string dbPath, ICytaLin log)
        {
            _dbPath = dbPath;
            _log = log;
        }

        /// <summary>
        /// Returns an open connection after making sure the schema exists and has every column
        /// listed for upgrade. On any exception it writes a fatal log entry and returns whatever
        /// result holds at that point: null if the connection object was never built, otherwise the
        /// connection in whatever state it reached.
        /// </summary>
        internal SQLiteConnection Connect()
        {
            SQLiteConnection result = null;
            try
            {
                // The existence check has to happen before Open, because opening a SQLite
                // connection to a missing file creates an empty one, and the new-file case could
                // then no longer be told apart from an existing file.
                bool file_not_exists = false;
                if (!string.IsNullOrWhiteSpace(_dbPath))
                {
                    var fi = new FileInfo(_dbPath);
                    if (!fi.Exists) { file_not_exists = true; }
                    result = new SQLiteConnection($"Data Source={_dbPath};Version=3;");
                }
                else
                {
                    var fi = new FileInfo("database.sqlite");
                    if (!fi.Exists) { file_not_exists = true; }
                    result = new SQLiteConnection($"Data Source=database.sqlite;Version=3;");
                }

                // Both branches assign result, so Open always runs on a constructed connection.
                result.Open();

                if (file_not_exists)
                {
                    // A new file gets the full current schema, which already contains every column
                    // the upgrade list would add.
                    CreateDBTables(result);
                }
                else
                {
                    // Each entry names a column that may be missing from older files. The NOT NULL
                    // column carries a default because SQLite only allows ALTER TABLE ADD COLUMN
                    // with NOT NULL when a non-null default is given; existing rows then read
                    // stopJobOnError as 1.
                    var tableColumnDefinitions = new List<TableColumnDefinition>()
                    {
                        new TableColumnDefinition(){TableName="SyncJob",ColumnName="stopJobOnError",ColumnDefinition="INTEGER NOT NULL DEFAULT 1"},
                    };

                    CheckAppDbUpdate(result, tableColumnDefinitions);
                }

            }
            catch (Exception ex)
            {

                _log.Fatal("Could not connect to Database", ex);
            }

            return result;

        }

        /// <summary>
        /// Upgrades database if columns are missing
        /// </summary>
        private void CheckAppDbUpdate(SQLiteConnection conn, List<TableColumnDefinition> tableColumnDefinitions)
        {
            // Entries are processed in list order and independently; one missing column does not
            // stop the others from being checked.
            foreach (var column in tableColumnDefinitions)
            {
                bool columnFound = false;

                using (var cmd = new SQLiteCommand($"PRAGMA table_info({column.TableName});", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The comparison ignores case, matching SQLite, which treats column names
                        // case-insensitively.
                        if (reader["name"].ToString().Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase))
                        {
                            columnFound = true;
                            break;
                        }
                    }
                }

                if (!columnFound)
                {
                    // The definition text is appended as is, so it must be valid SQLite column
                    // syntax such as "INTEGER NOT NULL DEFAULT 1".
                    using (var cmd = new SQLiteCommand($"ALTER TABLE {column.TableName} ADD COLUMN {column.ColumnName} {column.ColumnDefinition};", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// GeneralInfo key for the schema version; CreateDBTables writes CURRENT_DATABASE_VERSION
        /// under it and LoadSyncJobs reads it back into DbVersion.
        /// </summary>
        internal static string GENERAL_INFO_VERSION_KEY = "DbVersion";
        /// <summary>
        /// GeneralInfo key for the time of the last write, refreshed by UpdateDBLastChange and
        /// parsed by GetSyncJobCollectionGeneralData, so its value must always be in the ISO 8601
        /// format used here.
        /// </summary>
        static string GENERAL_INFO_LAST_CHANGED_KEY = "LastChanged";

        internal static string GENERAL_INFO_REVISION_KEY = "DbRevision";

        /// <summary>
        /// Both numbers are written as text into GeneralInfo only when a new file is created; an
        /// existing file keeps the values it was created with.
        /// </summary>
        internal static int CURRENT_DATABASE_VERSION = 1;
        internal static int CURRENT_DATABASE_REVISION = 1;

        /// <summary>
        /// Builds the whole schema and the initial GeneralInfo rows as one script wrapped in BEGIN
        /// and COMMIT, so a new file either gets all tables and rows or, if a statement fails
        /// before COMMIT, none of them are committed. The key names and values are interpolated
        /// into the script text. LogItem uses an INTEGER PRIMARY KEY with AUTOINCREMENT, which
        /// makes its id the rowid that AddUpdateLogItem reads back with last_insert_rowid.
        /// GeneralInfo has no IF NOT EXISTS, so running this on a file that already has that table
        /// would fail; Connect only calls it for a file that did not exist.
        /// </summary>
        private void CreateDBTables(SQLiteConnection conn)
        {
            string command = $@"
            BEGIN TRANSACTION;
            CREATE TABLE IF NOT EXISTS 'SyncJob' (
                'id'	TEXT NOT NULL,
                'syncLogId' TEXT NOT NULL,
                'title'	TEXT NOT NULL,
                'syncSourceConnectionId'	TEXT NOT NULL,
                'isOnDemand' INTEGER  NOT NULL,
                'ignoreHiddenFiles' INTEGER  NOT NULL,
                'ignoreSystemFiles' INTEGER NOT NULL,
                'deleteToRecycleBin' INTEGER NOT NULL,
                'pollingInterval' INTEGER NOT NULL,
                'stopJobOnError' INTEGER NOT NULL,
                PRIMARY KEY('id')
            );
            CREATE TABLE IF NOT EXISTS 'SyncJobSourceConnection'(
                'ConnectionId'  TEXT NOT NULL,
                'leftSourceId'     TEXT NOT NULL,
                'rightSourceId'  TEXT NOT NULL,
                'direction' TEXT NOT NULL,
                PRIMARY KEY('ConnectionId')
            );
            CREATE TABLE IF NOT EXISTS 'SyncSource'(
                'id'            TEXT NOT NULL,
                'location'      TEXT NOT NULL,
                'driveletter'   TEXT NOT NULL,
                'drivetype'     TEXT NOT NULL,
                'syncsourcetype' TEXT NOT NULL,
                'volumeserialnumber' TEXT,
                PRIMARY KEY('id')
            );
            CREATE TABLE IF NOT EXISTS 'SyncLog' (
                'id'	TEXT NOT NULL,
                'lastSync'	TEXT NOT NULL,
                'hasError'  INTEGER NOT NULL,
                PRIMARY KEY('id')
            );
            CREATE TABLE IF NOT EXISTS 'LogItem' (
                'id'	INTEGER NOT NULL UNIQUE,
                'syncLogId'	TEXT NOT NULL,
                'filePath'	TEXT NOT NULL,
                'lastSync'	TEXT NOT NULL,
                'targetFile' TEXT,
                'syncAction' TEXT NOT NULL,
                'hasError' INTEGER NOT NULL,
                'errorMessage' TEXT,
                PRIMARY KEY('id' AUTOINCREMENT)
            );
            CREATE TABLE 'GeneralInfo' (
                'key'   TEXT UNIQUE,
                'value' TEXT,
                PRIMARY KEY('key')
            );
             
            INSERT INTO GeneralInfo(key,value) VALUES ('{GENERAL_INFO_VERSION_KEY}', '{CURRENT_DATABASE_VERSION}');
            INSERT INTO GeneralInfo(key,value) VALUES ('{GENERAL_INFO_REVISION_KEY}', '{CURRENT_DATABASE_REVISION}');
            INSERT INTO GeneralInfo(key,value) VALUES ('{GENERAL_INFO_LAST_CHANGED_KEY}', '{GetDateTimeISO8601(DateTime.Now)}');
            COMMIT;
            ";
            // A single ExecuteNonQuery runs every statement in the script in order.
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = command;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        /// <summary>
        /// Relies on Connect returning an open connection; the general data is read before the
        /// jobs, and the connection is closed before the collection is returned.
        /// </summary>
        internal SyncJobCollection LoadSyncJobs()
        {
            SQLiteConnection conn = Connect();

            SyncJobCollection syncJobCollection = new SyncJobCollection();
            // Requires both the LastChanged and DbVersion rows to exist; a missing LastChanged row
            // yields an empty string that the date parser rejects with a FormatException.
            GetSyncJobCollectionGeneralData(ref syncJobCollection, conn);
            syncJobCollection.SyncJobs = GetSyncJobs(conn);

            conn.Close();
            return syncJobCollection;

        }

        /// <summary>
        /// Writes the job row and then its source connection and both sources, but not the SyncLog
        /// row, which AddUpdateSyncLog writes. The statements are not wrapped in a transaction, so
        /// if a later step throws, the earlier ones stay written; the exception is logged and not
        /// rethrown.
        /// </summary>
        internal void AddUpdateSyncJob(SyncJob job, SQLiteConnection conn)
        {
            try
            {
                SQLiteCommand cmd = conn.CreateCommand();
                // INSERT OR REPLACE keyed on the id primary key inserts a new job or replaces the
                // existing row with the same Guid, so saving an edited job needs no separate
                // update path. Parameters are bound by name, so the order of the AddWithValue
                // calls does not matter.
                cmd.CommandText = @"INSERT OR REPLACE INTO SyncJob(id,syncLogId,title,syncSourceConnectionId,isOnDemand,ignoreHiddenFiles,ignoreSystemFiles,deleteToRecycleBin,pollingInterval,stopJobOnError) VALUES(@jobid,@synclogid,@title,@connectionid,@ondemand,@ignorehiddenfiles,@ignoresystemfiles,@deletetorecyclebin,@pollingduration,@stopJobOnError);";
                cmd.Parameters.AddWithValue("@jobid", job.Id.ToString());
                cmd.Parameters.AddWithValue("@synclogid", job.SyncLog.Id.ToString());
                cmd.Parameters.AddWithValue("@title", job.Title);
                cmd.Parameters.AddWithValue("@connectionid", job.SyncSourceConnection.Id.ToString());
                // Booleans are stored as 0 or 1 in INTEGER columns; GetSyncJobs reads them back
                // with GetBoolean.
                cmd.Parameters.AddWithValue("@ondemand", Convert.ToInt32(job.IsOnDemand));
                cmd.Parameters.AddWithValue("@ignorehiddenfiles", Convert.ToInt32(job.IgnoreHiddenFiles));
                cmd.Parameters.AddWithValue("@stopJobOnError", Convert.ToInt32(job.StopJobOnError));
                cmd.Parameters.AddWithValue("@ignoresystemfiles", Convert.ToInt32(job.IgnoreSystemFiles));
                cmd.Parameters.AddWithValue("@deletetorecyclebin", Convert.ToInt32(job.DeleteToRecycleBin));
                cmd.Parameters.AddWithValue("@pollingduration", job.PollingDurationInSeconds);

                cmd.ExecuteNonQuery();
                cmd.Dispose();

                AddUpdateSyncSources(job.SyncSourceConnection, conn);
                // AddUpdateSyncSources has already refreshed LastChanged; this second write sets
                // it again after the job row.
                UpdateDBLastChange(conn);
            }
            catch (Exception ex)
            {

                _log.Error(ex);
            }
        }

        /// <summary>
        /// Upserts the connection row and both source rows, each with INSERT OR REPLACE on its
        /// primary key. Errors are logged and not rethrown, and rows written before the failing
        /// statement remain.
        /// </summary>
        internal void AddUpdateSyncSources(SyncSourceConnection syncConnection, SQLiteConnection conn)
        {
            try
            {
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = @"INSERT OR REPLACE INTO SyncJobSourceConnection(ConnectionId, leftSourceId,rightSourceId,direction) VALUES(@connectionid,@leftsourceid,@rigthsourceid,@syncdirection);";

                cmd.Parameters.AddWithValue("@connectionid", syncConnection.Id.ToString());
                cmd.Parameters.AddWithValue("@leftsourceid", syncConnection.LeftSyncSource.Id.ToString());
                cmd.Parameters.AddWithValue("@rigthsourceid", syncConnection.RightSyncSource.Id.ToString());
                // The direction is stored as the enum name and read back by GetSyncDirectionEnum,
                // which maps any unknown name to None.
                cmd.Parameters.AddWithValue("@syncdirection", syncConnection.SyncDirection.ToString());

                cmd.ExecuteNonQuery();
                cmd.Dispose();

                var sourceLeftCmd = conn.CreateCommand();
                sourceLeftCmd.CommandText = @"INSERT OR REPLACE INTO SyncSource(id, location, driveletter, drivetype,syncsourcetype, volumeserialnumber) VALUES(@id,@location,@driveletter,@drivetype,@syncsourcetype,@volumeserialnumbner);";

                sourceLeftCmd.Parameters.AddWithValue("@id", syncConnection.LeftSyncSource.Id.ToString());
                sourceLeftCmd.Parameters.AddWithValue("@location", syncConnection.LeftSyncSource.Location);
                sourceLeftCmd.Parameters.AddWithValue("@driveletter", syncConnection.LeftSyncSource.DriveLetter);
                // DriveType and SyncSourceType are stored as enum names; GetSyncSource parses them
                // back with Enum.Parse ignoring case, so renaming an enum member makes older rows
                // fail to load.
                sourceLeftCmd.Parameters.AddWithValue("@drivetype", syncConnection.LeftSyncSource.DriveType.ToString());
                sourceLeftCmd.Parameters.AddWithValue("@syncsourcetype", syncConnection.LeftSyncSource.SyncSourceType.ToString());
                // volumeserialnumber is the only nullable SyncSource column, and GetSyncSource
                // turns a NULL back into null.
                sourceLeftCmd.Parameters.AddWithValue("@volumeserialnumbner", syncConnection.LeftSyncSource.VolumeSerialNumber);

                sourceLeftCmd.ExecuteNonQuery();
                sourceLeftCmd.Dispose();

                var sourceRightCmd = conn.CreateCommand();
                sourceRightCmd.CommandText = @"INSERT OR REPLACE INTO SyncSource(id, location, driveletter, drivetype,syncsourcetype, volumeserialnumber) VALUES(@id,@location,@driveletter,@drivetype,@syncsourcetype,@volumeserialnumbner);";

                sourceRightCmd.Parameters.AddWithValue("@id", syncConnection.RightSyncSource.Id.ToString());
                sourceRightCmd.Parameters.AddWithValue("@location", syncConnection.RightSyncSource.Location);
                sourceRightCmd.Parameters.AddWithValue("@driveletter", syncConnection.RightSyncSource.DriveLetter);
                sourceRightCmd.Parameters.AddWithValue("@drivetype", syncConnection.RightSyncSource.DriveType.ToString());
                sourceRightCmd.Parameters.AddWithValue("@syncsourcetype", syncConnection.RightSyncSource.SyncSourceType.ToString());
                sourceRightCmd.Parameters.AddWithValue("@volumeserialnumbner", syncConnection.RightSyncSource.VolumeSerialNumber);

                sourceRightCmd.ExecuteNonQuery();
                sourceRightCmd.Dispose();

                UpdateDBLastChange(conn);
            }
            catch (Exception ex)
            {

                _log.Error(ex);
            }

        }
        /// <summary>
        /// Removes the job, its connection, both sources, its SyncLog row and every LogItem of that
        /// log, in that order, each as a separate statement. A failure stops the remaining deletes,
        /// writes the message to the console and keeps the rows already deleted.
        /// </summary>
        internal void DeleteSyncJob(SyncJob syncJob, SQLiteConnection conn)
        {
            try
            {
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = @"DELETE FROM SyncJob WHERE id=@id;";
                cmd.Parameters.AddWithValue("@id", syncJob.Id.ToString());
                cmd.ExecuteNonQuery();
                cmd.Dispose();


                // The connection and sources are deleted by the ids held in the in-memory job, so
                // the job object must still carry them.
                var connectionCmd = conn.CreateCommand();
                connectionCmd.CommandText = @"DELETE FROM SyncJobSourceConnection WHERE ConnectionId=@id";
                connectionCmd.Parameters.AddWithValue("@id", syncJob.SyncSourceConnection.Id.ToString());
                connectionCmd.ExecuteNonQuery();
                connectionCmd.Dispose();

                var leftSyncSourceCmd = conn.CreateCommand();
                leftSyncSourceCmd.CommandText = @"DELETE FROM SyncSource WHERE id=@id";
                leftSyncSourceCmd.Parameters.AddWithValue("@id", syncJob.SyncSourceConnection.LeftSyncSource.Id.ToString());
                leftSyncSourceCmd.ExecuteNonQuery();
                leftSyncSourceCmd.Dispose();


                var rightSyncSourceCmd = conn.CreateCommand();
                rightSyncSourceCmd.CommandText = @"DELETE FROM SyncSource WHERE id=@id";
                rightSyncSourceCmd.Parameters.AddWithValue("@id", syncJob.SyncSourceConnection.RightSyncSource.Id.ToString());
                rightSyncSourceCmd.ExecuteNonQuery();
                rightSyncSourceCmd.Dispose();

                var logCmd = conn.CreateCommand();
                logCmd.CommandText = @"DELETE FROM SyncLog WHERE id=@id";
                logCmd.Parameters.AddWithValue("@id", syncJob.SyncLog.Id.ToString());
                logCmd.ExecuteNonQuery();
                logCmd.Dispose();

                var logsCmd = conn.CreateCommand();
                logsCmd.CommandText = @"DELETE FROM LogItem WHERE syncLogId=@id";
                logsCmd.Parameters.AddWithValue("@id", syncJob.SyncLog.Id.ToString());
                logsCmd.ExecuteNonQuery();
                logsCmd.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Not able to delete SyncJob! " + ex.Message);
            }

            // Runs outside the try block, so it executes even after a failed delete, and an
            // exception from it reaches the caller.
            UpdateDBLastChange(conn);
        }

        /// <summary>
        /// Upserts the SyncLog row, then saves all of the log's items in their own transaction,
        /// then refreshes LastChanged. There is no catch here, so a failure of the first statement
        /// reaches the caller, while item failures are logged inside AddUpdateLogItem.
        /// </summary>
        internal void AddUpdateSyncLog(SyncJob job, SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = @"INSERT OR REPLACE INTO SyncLog(id,lastSync,hasError) VALUES(@id,@time,@haserror);";
            cmd.Parameters.AddWithValue("@id", job.SyncLog.Id.ToString());
            // The log time is stored as ISO 8601 text, which GetSyncLog parses back.
            cmd.Parameters.AddWithValue("@time", GetDateTimeISO8601(job.SyncLog.LastSync));
            cmd.Parameters.AddWithValue("@haserror", Convert.ToInt32(job.SyncLog.HasError));
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            AddUpdateLogItem(job.SyncLog, conn);

            UpdateDBLastChange(conn);
        }

        /// <summary>
        /// Saves each item of the log inside one transaction: items with Id -1 are inserted and get
        /// their new database id written back, all others are updated by id. SQLite transactions
        /// belong to the connection, so every command created from conn in this block runs inside
        /// tr, including the LastChanged update. On any exception the error is logged and the whole
        /// batch is rolled back.
        /// </summary>
        internal void AddUpdateLogItem(SyncLog log, SQLiteConnection conn)
        {
            using (var tr = conn.BeginTransaction())
            {
                try
                {
                    foreach (var item in log.LogItems)
                    {
                        // -1 marks an item that has no row yet; after the insert below it holds
                        // the real id, so saving the same log again updates instead of inserting
                        // twice.
                        if (item.Id == -1) //not in DB yet
                        {
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = @"INSERT INTO LogItem(syncLogId,filePath,lastSync,targetFile,syncAction,hasError,errorMessage) VALUES(@id,@filepath,@time,@targetpath,@syncaction,@haserror,@errormessage);";
                                cmd.Parameters.AddWithValue("@id", log.Id.ToString());
                                cmd.Parameters.AddWithValue("@filepath", item.FilePath);
                                cmd.Parameters.AddWithValue("@time", GetDateTimeISO8601(item.LastSync));
                                cmd.Parameters.AddWithValue("@targetpath", item.TargetPath);
                                cmd.Parameters.AddWithValue("@syncaction", item.SyncAction.ToString());
                                cmd.Parameters.AddWithValue("@haserror", Convert.ToInt32(item.HasError));
                                cmd.Parameters.AddWithValue("@errormessage", item.ErrorMessage);
                                cmd.ExecuteNonQuery();
                            }

                            // last_insert_rowid is per connection and returns the id of the insert
                            // just made on conn; SQLite returns it as a 64-bit integer, hence the
                            // cast to long.
                            using (var t = conn.CreateCommand())
                            {
                                t.CommandText = "select last_insert_rowid()";
                                item.Id = (long)t.ExecuteScalar();
                            }
                        }
                        else //update in db
                        {
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                // The update rewrites every column, including syncLogId, so an
                                // item moved to another log object is reassigned to that log. An
                                // Id with no matching row updates nothing and raises no error.
                                cmd.CommandText = @"UPDATE LogItem SET syncLogId = @id, filePath = @filepath, lastSync = @time, targetFile = @targetpath, syncAction = @syncaction, hasError = @haserror, errorMessage = @errormessage WHERE Id = @itemId;";
                                cmd.Parameters.AddWithValue("@id", log.Id.ToString());
                                cmd.Parameters.AddWithValue("@filepath", item.FilePath);
                                cmd.Parameters.AddWithValue("@time", GetDateTimeISO8601(item.LastSync));
                                cmd.Parameters.AddWithValue("@targetpath", item.TargetPath);
                                cmd.Parameters.AddWithValue("@syncaction", item.SyncAction.ToString());
                                cmd.Parameters.AddWithValue("@haserror", Convert.ToInt32(item.HasError));
                                cmd.Parameters.AddWithValue("@errormessage", item.ErrorMessage);
                                cmd.Parameters.AddWithValue("@itemId", item.Id);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // Done before Commit so LastChanged only changes when the items are committed.
                    UpdateDBLastChange(conn);

                    tr.Commit();
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    tr.Rollback();
                }
            }
        }

        /// <summary>
        /// Deletes one item by id in its own transaction; a missing id deletes nothing. Unlike the
        /// other write methods it does not refresh LastChanged.
        /// </summary>
        internal void RemoveLogItem(long itemId, SQLiteConnection conn)
        {
            using (var tr = conn.BeginTransaction())
            {
                try
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM LogItem WHERE Id = @itemId;";
                        cmd.Parameters.AddWithValue("@itemId", itemId);
                        cmd.ExecuteNonQuery();
                    }

                    tr.Commit();
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    tr.Rollback();
                }
            }
        }

        /// <summary>
        /// Keeps the 100 newest items of the log and deletes those beyond them dated three months
        /// ago or earlier. The subquery orders by lastSync descending and uses LIMIT -1, which
        /// SQLite treats as no limit, with OFFSET 100 to skip the newest 100. For example, with 150
        /// items of which the oldest 60 are over three months old, the subquery yields the 50
        /// oldest, all 50 are deleted, and the 10 other old items survive because they are among
        /// the newest 100.
        /// </summary>
        internal void ClearLogsOlderThan3Month(string logID, SQLiteConnection conn)
        {

            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE from LogItem where lastSync in ( select LogItem.lastSync from LogItem where syncLogId=@id ORDER BY lastSync DESC LIMIT -1 OFFSET 100) AND date(lastSync) <= date('now','-3 MONTH');";
            cmd.Parameters.AddWithValue("@id", logID);
            cmd.ExecuteReader();
            cmd.Dispose();
        }

        /// <summary>
        /// Wraps the string overload so any failure is logged as "Failed to clean logs." instead of
        /// reaching the caller; nothing else is done on failure.
        /// </summary>
        internal void ClearLogsOlderThan3Month(SyncLog log, SQLiteConnection conn)
        {
            try
            {
                ClearLogsOlderThan3Month(log.Id.ToString(), conn);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to clean logs.", ex);
            }

        }



        /// <summary>
        /// Builds a job per SyncJob row, loading its connection, both sources and a log with only
        /// its newest 25 items through nested queries on the same connection while this reader is
        /// still open, which SQLite allows. A malformed Guid or an unknown enum name in any row
        /// throws and stops the whole load.
        /// </summary>
        private ObservableCollection<SyncJob> GetSyncJobs(SQLiteConnection conn)
        {
            ObservableCollection<SyncJob> jobs = new ObservableCollection<SyncJob>();
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = $"SELECT id,syncLogId,title,syncSourceConnectionId,isOnDemand,ignoreHiddenFiles,ignoreSystemFiles,deleteToRecycleBin,pollingInterval,stopJobOnError FROM SyncJob";

            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                SyncJob job = new SyncJob()
                {
                    Id = Guid.Parse(reader.GetString(0)),
                    Title = reader.GetString(2),
                    SyncSourceConnection = GetSourceConnection(Guid.Parse(reader.GetString(3)), conn),
                    IsOnDemand = reader.GetBoolean(4),
                    IgnoreHiddenFiles = reader.GetBoolean(5),
                    IgnoreSystemFiles = reader.GetBoolean(6),
                    DeleteToRecycleBin = reader.GetBoolean(7),
                    PollingDurationInSeconds = reader.GetInt32(8),
                    SyncLog = GetSyncLog(Guid.Parse(reader.GetString(1)), 25, 0, conn),
                    StopJobOnError = reader.GetBoolean(9)
                };

                // Kept as a fallback. The shown GetSyncLog always returns an object, so an empty
                // job log comes back with the job's log id instead of null.
                if (job.SyncLog == null)
                {
                    job.SyncLog = new SyncLog();
                }

                jobs.Add(job);
            }
            reader.Close();
            cmd.Dispose();
            return jobs;
        }


        /// <summary>
        /// Returns the connection for the first matching row, or null when none matches; the
        /// finally block closes the reader and command on both paths, including the return from
        /// inside the loop.
        /// </summary>
        private SyncSourceConnection GetSourceConnection(Guid connectionId, SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT ConnectionId,leftSourceId,rightSourceId,direction FROM SyncJobSourceConnection where ConnectionId=@id;";
            cmd.Parameters.AddWithValue("@id", connectionId.ToString());
            var reader = cmd.ExecuteReader();
            var syncConn = new SyncSourceConnection();
            try
            {
                while (reader.Read())
                {
                    syncConn.Id = Guid.Parse(reader.GetString(0));
                    syncConn.LeftSyncSource = GetSyncSource(Guid.Parse(reader.GetString(1)), conn);
                    syncConn.RightSyncSource = GetSyncSource(Guid.Parse(reader.GetString(2)), conn);
                    // Any stored name other than the three known directions becomes
                    // SyncDirection.None.
                    syncConn.SyncDirection = GetSyncDirectionEnum(reader.GetString(3));
                    return syncConn;
                }
            }
            finally
            {
                reader.Close();
                cmd.Dispose();
            }

            return null;
        }


        /// <summary>
        /// Returns null when no row has the id; with several rows the last one read would win,
        /// though id is the primary key.
        /// </summary>
        private SyncSource GetSyncSource(Guid syncSourceID, SQLiteConnection conn)
        {
            SyncSource syncSource = null;
            SQLiteCommand cmd = conn.CreateCommand();
            // nameof(SyncSource) gives the table name "SyncSource", so renaming the class would
            // change the table this query reads.
            cmd.CommandText = $"SELECT id,location,driveletter,drivetype,syncsourcetype,volumeserialnumber FROM {nameof(SyncSource)} where id=@id;";
            cmd.Parameters.AddWithValue("@id", syncSourceID.ToString());
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                syncSource = new SyncSource()
                {
                    Id = Guid.Parse(reader.GetString(0)),
                    Location = reader.GetString(1),
                    DriveLetter = reader.GetString(2),
                    DriveType = (System.IO.DriveType)Enum.Parse(typeof(System.IO.DriveType), reader.GetString(3), true),
                    SyncSourceType = (SyncSourceType)Enum.Parse(typeof(SyncSourceType), reader.GetString(4), true),
                    VolumeSerialNumber=reader.IsDBNull(5) ? null : reader.GetString(5),
                };
            }
            reader.Close();
            cmd.Dispose();
            return syncSource;
        }

        /// <summary>
        /// Loads every log item, with no paging. Without a matching row it returns an empty SyncLog
        /// that carries logId.
        /// </summary>
        public SyncLog GetSyncLog(Guid logId, SQLiteConnection conn)
        {

            // The returned log starts with logId, so without a SyncLog row the caller still gets
            // an object with that id and default LastSync, HasError and LogItems.
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = $"SELECT id,lastSync,hasError FROM SyncLog where id=@id;";
            cmd.Parameters.AddWithValue("@id", logId.ToString());
            var reader = cmd.ExecuteReader();
            var syncLog = new SyncLog { Id = logId };
            while (reader.Read())
            {
                syncLog.Id = Guid.Parse(reader.GetString(0));
                syncLog.LastSync = GetDateTimeFromTimeISO8601(reader.GetString(1));
                syncLog.HasError = reader.GetBoolean(2);
                // Calls the unpaged GetLogs, which loads all items of this log.
                syncLog.LogItems = GetLogs(Guid.Parse(reader.GetString(0)), conn);
            }
            reader.Close();
            cmd.Dispose();
            return syncLog;
        }

        /// <summary>
        /// Same lookup as the public overload, but fills LogItems with one page of the newest
        /// items; without a SyncLog row LogItems is never assigned and keeps whatever SyncLog sets
        /// by default.
        /// </summary>
        private SyncLog GetSyncLog(Guid logId, int count, int page, SQLiteConnection conn)
        {

            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = $"SELECT id,lastSync,hasError FROM SyncLog where id=@id;";
            cmd.Parameters.AddWithValue("@id", logId.ToString());
            var reader = cmd.ExecuteReader();
            var syncLog = new SyncLog { Id = logId };
            while (reader.Read())
            {
                syncLog.Id = Guid.Parse(reader.GetString(0));
                syncLog.LastSync = GetDateTimeFromTimeISO8601(reader.GetString(1));
                syncLog.HasError = reader.GetBoolean(2);
                syncLog.LogItems = GetLogs(syncLog, count, page, conn);
            }
            reader.Close();
            cmd.Dispose();
            return syncLog;
        }

        /// <summary>
        /// Reads every item of the log with no ORDER BY, so the order is whatever SQLite returns. A
        /// NULL targetFile becomes an empty string here, while the paged GetLogs yields null for
        /// it.
        /// </summary>
        private ObservableCollection<LogItem> GetLogs(Guid logId, SQLiteConnection conn)
        {
            ObservableCollection<LogItem> logItemList = new ObservableCollection<LogItem>();
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = $"SELECT id,syncLogId,filePath,lastSync,targetFile,syncAction,hasError,errorMessage FROM LogItem where syncLogId=@id;";
            cmd.Parameters.AddWithValue("@id", logId.ToString());
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                LogItem item = new LogItem();
                // The id is read as a 32-bit value although the column is a 64-bit rowid.
                item.Id = reader.GetInt32(0);
                item.FilePath = reader.IsDBNull(2) ? "" : reader.GetString(2); ;
                item.LastSync = GetDateTimeFromTimeISO8601(reader.GetString(3));
                item.TargetPath = reader.IsDBNull(4) ? "" : reader.GetString(4);
                item.SyncAction = GetSyncActionEnum(reader.GetString(5));
                item.HasError = reader.GetBoolean(6);
                item.ErrorMessage = reader.IsDBNull(7) ? null : reader.GetString(7);
                logItemList.Add(item);
            }
            reader.Close();
            cmd.Dispose();
            return logItemList;
        }

        /// <summary>
        /// Returns one page of the log's items, newest first. count and page are concatenated into
        /// the SQL as numbers: count 25 with page 2 gives LIMIT 25 OFFSET 50, the 51st to 75th
        /// newest items. The ordering compares lastSync as text, which follows time order while all
        /// values share the same offset, because every field of the format has a fixed width.
        /// </summary>
        internal ObservableCollection<LogItem> GetLogs(SyncLog log, int count, int page, SQLiteConnection conn)
        {
            ObservableCollection<LogItem> logItemList = new ObservableCollection<LogItem>();
            SQLiteCommand cmd = conn.CreateCommand();
            // SELECT * is read by position below, which depends on the column order of CREATE
            // TABLE: id, syncLogId, filePath, lastSync, targetFile, syncAction, hasError,
            // errorMessage. ALTER TABLE ADD COLUMN appends at the end, so added columns do not
            // shift these positions.
            cmd.CommandText = "SELECT * FROM LogItem where syncLogId=@id ORDER BY lastSync DESC LIMIT " + count.ToString() + " OFFSET " + ((page * count).ToString());
            cmd.Parameters.AddWithValue("@id", log.Id.ToString());
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                LogItem item = new LogItem();
                item.Id = reader.GetInt32(0);
                item.FilePath = reader.GetString(2);
                item.LastSync = GetDateTimeFromTimeISO8601(reader.GetString(3));
                item.TargetPath = reader.IsDBNull(4) ? null : reader.GetString(4);
                item.SyncAction = GetSyncActionEnum(reader.GetString(5));
                item.HasError = reader.GetBoolean(6);
                item.ErrorMessage = reader.IsDBNull(7) ? null : reader.GetString(7);
                logItemList.Add(item);
            }
            reader.Close();
            cmd.Dispose();
            return logItemList;
        }

        /// <summary>
        /// Fills the collection's header values from GeneralInfo: LastChange parsed as a date and
        /// DbVersion kept as the stored text.
        /// </summary>
        private void GetSyncJobCollectionGeneralData(ref SyncJobCollection syncJobCollection, SQLiteConnection conn)
        {
            syncJobCollection.LastChange = GetDateTimeFromTimeISO8601(GetGeneralInfo(GENERAL_INFO_LAST_CHANGED_KEY, conn));
            syncJobCollection.DbVersion = GetGeneralInfo(GENERAL_INFO_VERSION_KEY, conn);
        }

        /// <summary>
        /// The K specifier writes an offset such as +02:00 for a local time, Z for UTC and nothing
        /// for an unspecified kind; UpdateDBLastChange and CreateDBTables pass DateTime.Now, so
        /// they store the local offset.
        /// </summary>
        private string GetDateTimeISO8601(DateTime date)
        {
            // Uses the invariant culture for the calendar and time separator. Readers parse with
            // InvariantCulture, so stored values do not depend on the running culture.
            return date.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses the stored text back; with DateTimeStyles.None a value carrying an offset is
        /// converted to local time.
        /// </summary>
        private DateTime GetDateTimeFromTimeISO8601(string SqlDateString)
        {
            // Rows written before the invariant format carry the time separator of the culture
            // they were written under, such as "13.45.10" under fi-FI.
            if (DateTime.TryParseExact(SqlDateString, "yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                return date;
            // Throws FormatException when the text matches neither the invariant nor the
            // current-culture form, including an empty string.
            return DateTime.ParseExact(SqlDateString, "yyyy-MM-ddTHH:mm:ssK", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the stored value for the key, or an empty string when no row exists; key is
        /// unique, so at most one row is read.
        /// </summary>
        internal string GetGeneralInfo(string key, SQLiteConnection conn)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT key,value FROM GeneralInfo where key = @key";
            cmd.Parameters.AddWithValue("@key", key);
            var reader = cmd.ExecuteReader();
            string result = string.Empty;
            while (reader.Read())
            {
                result = reader.GetString(1);
            }
            reader.Close();
            cmd.Dispose();
            return result;
        }

        /// <summary>
        /// Stamps GeneralInfo with the current local time in the stored ISO 8601 format;
        /// GetSyncJobCollectionGeneralData reads it back as the collection's LastChange.
        /// </summary>
        private void UpdateDBLastChange(SQLiteConnection conn)
        {
            SetGeneralInfo(GENERAL_INFO_LAST_CHANGED_KEY, GetDateTimeISO8601(DateTime.Now), conn);
        }

        /// <summary>
        /// Inserts the key or, when it already exists, only replaces its value through ON CONFLICT
        /// DO UPDATE, so the row is kept rather than deleted and reinserted as with INSERT OR
        /// REPLACE.
        /// </summary>
        private static void SetGeneralInfo(string key, string value, SQLiteConnection conn)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentOutOfRangeException(nameof(key), @"""key"" may not be empty or null, as it must be unique.");

            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "INSERT INTO GeneralInfo(key,value) VALUES (@key, @value) ON CONFLICT(key) DO UPDATE SET value=excluded.value";
            cmd.Parameters.AddWithValue("@key", key);
            cmd.Parameters.AddWithValue("@value", value);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        /// <summary>
        /// Compares ignoring case against the three direction names and returns None for anything
        /// else, so an unknown stored value loads instead of throwing.
        /// </summary>
        private SyncDirection GetSyncDirectionEnum(string value)
        {
            if (value.Equals(SyncDirection.LeftToRight.ToString(), StringComparison.OrdinalIgnoreCase))
                return SyncDirection.LeftToRight;
            if (value.Equals(SyncDirection.RightToLeft.ToString(), StringComparison.OrdinalIgnoreCase))
                return SyncDirection.RightToLeft;
            if (value.Equals(SyncDirection.Bidirectional.ToString(), StringComparison.OrdinalIgnoreCase))
                return SyncDirection.Bidirectional;

            return SyncDirection.None;
        }

        /// <summary>
        /// Only the four delete and overwrite actions are recognised, ignoring case; any other
        /// stored name, including one for an enum member not listed here, loads as SyncAction.None.
        /// </summary>
        private SyncAction GetSyncActionEnum(string value)
        {
            if (value.Equals(SyncAction.DeleteFromLeftSource.ToString(), StringComparison.OrdinalIgnoreCase))
                return SyncAction.DeleteFromLeftSource;
            if (value.Equals(SyncAction.DeleteFromRightSource.ToString(), StringComparison.OrdinalIgnoreCase))
                return SyncAction.DeleteFromRightSource;
            if (value.Equals(SyncAction.OverwriteInLeftSource.ToString(), StringComparison.OrdinalIgnoreCase))
                return SyncAction.OverwriteInLeftSource;
            if (value.Equals(SyncAction.OverwriteInRightSource.ToString(), StringComparison.OrdinalIgnoreCase))
                return SyncAction.OverwriteInRightSource;

            return SyncAction.None;
        }
    }
}
