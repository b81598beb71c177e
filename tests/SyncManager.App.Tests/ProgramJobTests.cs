using System;
using System.IO;
using System.Threading;
using CytaLin;
using CytaLin.Commons.Enumerations;
using Easy.MessageHub;
using SyncManager.Global.Enums;
using SyncManager.Global.Model;
using SyncManager.Helper;
using SyncManager.Messages.Operations;
using SyncManager.ViewModel.Services;
using SyncManager.ViewModel.ViewModels;
using TalnoRex.Synchronisation;
using Xunit;

namespace SyncManager.App.Tests
{
    public class ProgramJobTests : IDisposable
    {
        private static readonly Log Log = new Log(null, "1", CytaLinLevel.Info, Path.Combine(Path.GetTempPath(), "syncmanager-app-tests.log"), logSystemInformation: false, logAppInformation: false);
        private readonly string _root = Path.Combine(Path.GetTempPath(), "sma-" + Guid.NewGuid().ToString("N"));

        public ProgramJobTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "left"));
            Directory.CreateDirectory(Path.Combine(_root, "right"));
        }

        public void Dispose() => Directory.Delete(_root, true);

        private SyncJob Job(SyncDirection direction, bool stopJobOnError = true) => new SyncJob("job", new SyncSourceConnection
        {
            LeftSyncSource = new SyncSource { Location = Path.Combine(_root, "left") },
            RightSyncSource = new SyncSource { Location = Path.Combine(_root, "right") },
            SyncDirection = direction
        }, true, false, true, stopJobOnError, 120);

        [Fact]
        public void DashboardRun_SyncsTheJobsFoldersThroughTheEngine()
        {
            File.WriteAllText(Path.Combine(_root, "right", "r.txt"), "r");
            var syncObject = SyncJobDashboardViewModel.CreateSyncObject(Job(SyncDirection.RightToLeft), CancellationToken.None, Path.Combine(_root, "cfg"));
            Directory.CreateDirectory(syncObject.ConfigurationPath);
            var engine = new SyncEngine(Log);
            engine.InitDatabase(syncObject);
            engine.SyncFolders(syncObject);
            Assert.Equal("r", File.ReadAllText(Path.Combine(_root, "left", "r.txt")));
        }

        [Fact]
        public void DashboardRun_HandsTheJobSettingsToTheEngine()
        {
            var syncObject = SyncJobDashboardViewModel.CreateSyncObject(Job(SyncDirection.Bidirectional, stopJobOnError: false), CancellationToken.None, "cfg");
            Assert.Equal(Path.Combine(_root, "left"), syncObject.BaseFolder);
            Assert.Equal(Path.Combine(_root, "right"), syncObject.TargetFolder);
            Assert.Equal(TalnoRex.Enums.SyncDirection.BIDIRECTIONAL, syncObject.Direction);
            Assert.True(syncObject.IgnoreErrors);
            Assert.True(syncObject.IgnoreHiddenFiles);
            Assert.True(syncObject.DeleteToRecycleBin);
            Assert.Equal("cfg" + Path.DirectorySeparatorChar, syncObject.ConfigurationPath);
            Assert.Equal(TalnoRex.Enums.SyncDirection.LEFTTORIGHT, SyncJobDashboardViewModel.CreateSyncObject(Job(SyncDirection.LeftToRight), CancellationToken.None, "cfg").Direction);
            Assert.Equal(TalnoRex.Enums.SyncDirection.NOT_SET, SyncJobDashboardViewModel.CreateSyncObject(Job(SyncDirection.None), CancellationToken.None, "cfg").Direction);
        }

        [Fact]
        public void Settings_FlagChangeUpdatesEveryJobAndReachesTheJobListSubscribers()
        {
            var db = new FakeDbService();
            db.Jobs.Add(Job(SyncDirection.LeftToRight));
            var hub = new MessageHub();
            SyncJob updated = null;
            // The creation wizard subscribes to the message class.
            hub.Subscribe<NotifyUpdatedSyncJobMessage>(m => updated = m.SyncJob);
            new SettingsHelper(Log, db, hub).ApplyHiddenFilesFlagChangeForAllSyncJobs(false);
            Assert.Equal(new[] { "UpdateSyncJob job" }, db.Calls);
            Assert.False(updated.IgnoreHiddenFiles);
        }

        [Fact]
        public void Cleanup_RunsAfterManualAndAutomaticRuns()
        {
            var db = new FakeDbService();
            var hub = new MessageHub();
            new CleanupService(db, hub, Log).Start();
            var job = Job(SyncDirection.LeftToRight);
            hub.Publish(new NotifyManualSyncJobEndedMessage(job));
            hub.Publish(new NotifyAutoSyncJobEndedMessage(job));
            Assert.Equal(2, db.Calls.Count);
            Assert.All(db.Calls, call => Assert.Equal("ClearLogsOlderThan3Month " + job.SyncLog.Id, call));
        }
    }
}
