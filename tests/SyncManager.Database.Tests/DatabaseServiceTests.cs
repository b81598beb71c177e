using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using AlbeLix.Helper;
using AlbeLix.Models;
using CytaLin;
using CytaLin.Commons.Enumerations;
using SyncManager.Global.Enums;
using SyncManager.Global.Helpers;
using SyncManager.Global.Model;
using Xunit;

// SQLiteConnection.Changed is static, and log4net's repository is shared by the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyncManager.Database.Tests
{
    public class DatabaseServiceTests : IDisposable
    {
        private static readonly Log Log = new Log(null, "1", CytaLinLevel.Info, Path.Combine(Path.GetTempPath(), "syncmanager-db-tests.log"), logSystemInformation: false, logAppInformation: false);
        private readonly AppInformation _app = new AppInformation { CompanyName = "SyncManagerTests", AppName = Guid.NewGuid().ToString("N") };
        private readonly DatabaseService _db;
        private readonly DateTime _now = new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Local);

        public DatabaseServiceTests() => _db = new DatabaseService(Log, _app);

        public void Dispose() => Directory.Delete(ApplicationPathHelper.GetApplicationLocalAppDataPath(_app), true);

        private string DbFile => Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(_app), "SyncManager.sqlite");

        private object Sql(string sql)
        {
            using (var conn = new SQLiteConnection($"Data Source={DbFile};Version=3;"))
            using (var cmd = new SQLiteCommand(sql, conn.OpenAndReturn()))
                return cmd.ExecuteScalar();
        }

        private static SyncJob NewJob(SyncDirection direction, SyncSourceType type = SyncSourceType.Local, SyncSource left = null)
        {
            left = left ?? new SyncSource { Location = "/data/left", DriveLetter = "/", DriveType = DriveType.Fixed, SyncSourceType = type };
            var right = new SyncSource { Location = "/media/usb", DriveLetter = "/", DriveType = DriveType.Removable, SyncSourceType = type, VolumeSerialNumber = "1234ABCD" };
            return new SyncJob("Job " + type, new SyncSourceConnection { LeftSyncSource = left, RightSyncSource = right, SyncDirection = direction }, true, false, true, false, 600);
        }

        private static string Describe(SyncJob j)
        {
            string Src(SyncSource s) => $"{s.Id}|{s.Location}|{s.DriveLetter}|{s.DriveType}|{s.SyncSourceType}|{s.VolumeSerialNumber}";
            var c = j.SyncSourceConnection;
            return $"{j.Id}|{j.Title}|{j.IsOnDemand}|{j.IgnoreHiddenFiles}|{j.IgnoreSystemFiles}|{j.DeleteToRecycleBin}|{j.StopJobOnError}|{j.PollingDurationInSeconds}|{c.Id}|{c.SyncDirection}|{Src(c.LeftSyncSource)}|{Src(c.RightSyncSource)}";
        }

        private void AddItems(SyncJob job, int count, Func<int, DateTime> time)
        {
            var actions = (SyncAction[])Enum.GetValues(typeof(SyncAction));
            for (var i = 0; i < count; i++)
                job.SyncLog.LogItems.Add(new LogItem { FilePath = "/data/left/f" + i, TargetPath = "/media/usb", LastSync = time(i), SyncAction = actions[i % actions.Length], HasError = i == 1, ErrorMessage = i == 1 ? "denied" : null });
        }

        [Fact]
        public void CreatesAValidDatabaseAndRefusesANewerOne()
        {
            Assert.True(_db.IsDatabaseValid());
            Assert.True(File.Exists(DbFile));
            Assert.Empty(_db.GetSyncJobs());

            Sql("UPDATE GeneralInfo SET value='2' WHERE key='DbVersion'");
            Assert.False(_db.IsDatabaseValid());
        }

        [Fact]
        public void AddsUpdatesLoadsAndDeletesJobsWithEveryEnumValue()
        {
            var types = (SyncSourceType[])Enum.GetValues(typeof(SyncSourceType));
            var jobs = types.Select((t, i) => NewJob((SyncDirection)(i % 4), t)).ToList();
            jobs.Add(NewJob(SyncDirection.LeftToRight, left: SyncSourceHelper.GetSyncSource(Path.GetTempPath(), Log)));
            jobs.ForEach(_db.AddOrUpdateSyncJob);

            jobs[0].Title = "Renamed";
            jobs[0].StopJobOnError = true;
            jobs[0].SyncSourceConnection.SyncDirection = SyncDirection.Bidirectional;
            _db.UpdateSyncJob(jobs[0]);

            Assert.Equal(jobs.Select(Describe).OrderBy(s => s), _db.GetSyncJobs().Select(Describe).OrderBy(s => s));

            _db.DeleteSyncJob(jobs[0]);
            Assert.Equal(jobs.Skip(1).Select(Describe).OrderBy(s => s), _db.GetSyncJobs().Select(Describe).OrderBy(s => s));
            Assert.Equal(2L * (jobs.Count - 1), Sql("SELECT count(*) FROM SyncSource"));
        }

        [Fact]
        public void AppendsLogItemsAndPagesThemNewestFirst()
        {
            var job = NewJob(SyncDirection.LeftToRight);
            _db.AddOrUpdateSyncJob(job);
            AddItems(job, 60, i => _now.AddSeconds(-i));
            _db.AddOrUpdateSyncLog(job);

            var pages = Enumerable.Range(0, 3).Select(p => _db.GetLogItems(job.SyncLog, 25, p)).ToList();
            Assert.Equal(new[] { 25, 25, 10 }, pages.Select(p => p.Count));
            var read = pages.SelectMany(p => p).ToList();
            Assert.Equal(job.SyncLog.LogItems.Select(i => $"{i.Id}|{i.FilePath}|{i.LastSync}|{i.SyncAction}|{i.HasError}|{i.ErrorMessage}"),
                read.Select(i => $"{i.Id}|{i.FilePath}|{i.LastSync}|{i.SyncAction}|{i.HasError}|{i.ErrorMessage}"));

            // A saved item is updated in place, not added again.
            job.SyncLog.LogItems[0].SyncAction = SyncAction.DeleteFromRightSource;
            _db.AddOrUpdateSyncLog(job);
            Assert.Equal(SyncAction.DeleteFromRightSource, _db.GetLogItems(job.SyncLog, 1, 0).Single().SyncAction);
            _db.RemoveLogItem(job.SyncLog.LogItems[0].Id);
            Assert.Equal(59, _db.GetSyncLog(job.SyncLog).LogItems.Count);
            Assert.Equal(25, _db.GetSyncJobs().Single().SyncLog.LogItems.Count);
        }

        [Fact]
        public void KeepsTheLogOfAJobFirstRunAfterARestart()
        {
            _db.AddOrUpdateSyncJob(NewJob(SyncDirection.LeftToRight));
            var job = new DatabaseService(Log, _app).GetSyncJobs().Single();
            AddItems(job, 2, i => _now.AddSeconds(-i));
            new DatabaseService(Log, _app).AddOrUpdateSyncLog(job);

            Assert.Equal(2, new DatabaseService(Log, _app).GetSyncJobs().Single().SyncLog.LogItems.Count);
        }

        [Fact]
        public void ClearsOnlyItemsBeyondTheNewest100ThatAreThreeMonthsOld()
        {
            var job = NewJob(SyncDirection.LeftToRight);
            AddItems(job, 100, i => _now.AddMinutes(-i));
            AddItems(job, 5, i => _now.AddMonths(-3).AddDays(2).AddMinutes(-i));
            AddItems(job, 5, i => _now.AddMonths(-3).AddDays(-2).AddMinutes(-i));
            var old = NewJob(SyncDirection.RightToLeft);
            AddItems(old, 103, i => _now.AddMonths(-5).AddMinutes(-i));
            _db.AddOrUpdateSyncLog(job);
            _db.AddOrUpdateSyncLog(old);

            _db.ClearLogsOlderThan3Month(job.SyncLog);
            _db.ClearLogsOlderThan3Month(old.SyncLog);

            Assert.Equal(105, _db.GetSyncLog(job.SyncLog).LogItems.Count);
            Assert.Equal(100, _db.GetSyncLog(old.SyncLog).LogItems.Count);
        }

        [Fact]
        public void KeepsDatesReadableAndClearableUnderACultureWithAnotherTimeSeparator()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
            try
            {
                var job = NewJob(SyncDirection.LeftToRight);
                AddItems(job, 103, i => _now.AddMonths(-5).AddMinutes(-i));
                _db.AddOrUpdateSyncLog(job);
                _db.ClearLogsOlderThan3Month(job.SyncLog);
                Assert.Equal(100, _db.GetSyncLog(job.SyncLog).LogItems.Count);

                // A row written before, in the format of the culture, stays readable.
                using (var conn = new SQLiteConnection($"Data Source={DbFile};Version=3;"))
                using (var cmd = new SQLiteCommand("UPDATE SyncLog SET lastSync=@time", conn.OpenAndReturn()))
                {
                    cmd.Parameters.AddWithValue("@time", _now.ToString("yyyy-MM-ddTHH:mm:ssK"));
                    cmd.ExecuteNonQuery();
                }
                Assert.Equal(_now, _db.GetSyncLog(job.SyncLog).LastSync);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UpgradesADatabaseWithoutStopJobOnError()
        {
            _db.AddOrUpdateSyncJob(NewJob(SyncDirection.RightToLeft));
            Sql("ALTER TABLE SyncJob RENAME TO OldJob; CREATE TABLE SyncJob AS SELECT id,syncLogId,title,syncSourceConnectionId,isOnDemand,ignoreHiddenFiles,ignoreSystemFiles,deleteToRecycleBin,pollingInterval FROM OldJob; DROP TABLE OldJob;");

            Assert.True(_db.GetSyncJobs().Single().StopJobOnError);
            Assert.True(_db.IsDatabaseValid());
        }

        [Fact]
        public void EveryCallClosesTheConnectionItOpens()
        {
            var open = new System.Collections.Generic.HashSet<object>();
            var opened = 0;
            SQLiteConnectionEventHandler count = (s, e) =>
            {
                if (e.EventType == SQLiteConnectionEventType.Opened && open.Add(s)) opened++;
                if (e.EventType == SQLiteConnectionEventType.Closed) open.Remove(s);
            };
            SQLiteConnection.Changed += count;
            try
            {
                var job = NewJob(SyncDirection.Bidirectional);
                AddItems(job, 2, i => _now.AddSeconds(-i));
                _db.AddOrUpdateSyncJob(job);
                _db.UpdateSyncJob(job);
                _db.AddOrUpdateSyncLog(job);
                _db.GetLogItems(job.SyncLog, 25, 0);
                _db.GetSyncLog(job.SyncLog);
                _db.ClearLogsOlderThan3Month(job.SyncLog);
                _db.RemoveLogItem(job.SyncLog.LogItems[0].Id);
                _db.GetSyncJobs();
                _db.IsDatabaseValid();
                _db.DeleteSyncJob(job);
            }
            finally
            {
                SQLiteConnection.Changed -= count;
            }

            Assert.Equal(10, opened);
            Assert.Empty(open);
        }
    }
}
