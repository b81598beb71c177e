/*
 * Exercises the sync job engine through the static Api. Each test builds a SyncJob whose source
 * and sink are folder names under one GUID-named root, starts it, waits up to 30 seconds for a
 * true result, and then checks the files, the protocol and the status. The tests cover one-way
 * download and upload, two-way sync in both orders, copy-only, archive and restore, stopping a
 * running job, and the replica id marker. Job ids come from a static counter shared by all
 * instances, except in the stop test, which uses a fixed id.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TalnoRex.Model.DataTransferObject;
using TalnoRex.Model.DataTransferObject.Protocol;
using TalnoRex.Model.DataTransferObject.Sync;
using Xunit;

namespace TalnoRex.Tests
{
    public class JobEngineTests : IDisposable
    {
        /// <summary>
        /// Incremented atomically, so each job started through Run gets a distinct id.
        /// </summary>
        private static long _ids;
        /// <summary>
        /// The root ends with a directory separator. Both SourceRoot and SinkRoot get this root,
        /// with the folder names as paths.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "trj-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private string Dir(string name) => Path.Combine(_root, name);

        /// <summary>
        /// Deletes the whole root recursively, including folders that only a job created.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        private void Write(string dir, string name, string text, int ageMinutes = 0)
        {
            var path = Path.Combine(Dir(dir), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            // ageMinutes backdates the local write time. For example, 60 against 1 makes the first
            // file the older one.
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-ageMinutes));
        }

        private string Read(string dir, string name) => File.Exists(Path.Combine(Dir(dir), name)) ? File.ReadAllText(Path.Combine(Dir(dir), name)) : null;

        /// <summary>
        /// Only the source folder is created here. A sink folder exists beforehand only if the test
        /// wrote into it.
        /// </summary>
        private SyncJob Run(ISyncModus type, string source = "src", string sink = "dst", bool copyOnly = false, DateTime ignoreNewerThen = default, bool shadowCopy = false)
        {
            Directory.CreateDirectory(Dir(source));
            var job = new SyncJob
            {
                Id = (ulong)Interlocked.Increment(ref _ids), SourceRoot = _root, SourcePath = source, SinkRoot = _root, SinkPath = sink,
                Type = type, CopyOnly = copyOnly, IgnoreNewerThen = ignoreNewerThen, UseShadowCopy = shadowCopy
            };
            // A job that never ends fails here instead of hanging the run.
            var run = Api.StartJob(job);
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)), "job did not end");
            // The task's result is the job's success flag, so a false result fails the test even
            // when the job ended in time.
            Assert.True(run.Result);
            return job;
        }

        [Fact]
        public void Download_MirrorsSourceAndSkipsFilteredFiles_WithoutSnapshot()
        {
            Write("src", Path.Combine("sub", "a.txt"), "a");
            Write("src", "desktop.ini", "skip");
            Write("src", "x.ObrotiaDiskId", "skip");
            Write("dst", "stale.txt", "old");
            // No shadow copy service here: the job reads the live files (as root, where a snapshot is tried).
            var job = Run(new Synchronize { Option = SynchronizeOption.Download }, shadowCopy: true);
            Assert.Equal("a", Read("dst", Path.Combine("sub", "a.txt")));
            // A download mirrors the source, so a file that exists only in the sink is removed.
            Assert.Null(Read("dst", "stale.txt"));
            Assert.Null(Read("dst", "desktop.ini"));
            Assert.Null(Read("dst", "x.ObrotiaDiskId"));
            Assert.Contains(job.Protocol, p => (p.Item as Information)?.Type == InformationType.FileFilter);
            Assert.Contains(job.Protocol, p => (p.Item as Information)?.Type == InformationType.ExtensionFilter);
            Assert.Equal(State.Success, job.Status.State);
        }

        [Fact]
        public void CopyOnly_KeepsSinkOnlyFiles()
        {
            Write("src", "a.txt", "a");
            Write("dst", "keep.txt", "k");
            // This is the same download, but with copy-only the sink-only keep.txt stays.
            Run(new Synchronize { Option = SynchronizeOption.Download }, copyOnly: true);
            Assert.Equal("a", Read("dst", "a.txt"));
            Assert.Equal("k", Read("dst", "keep.txt"));
        }

        [Fact]
        public void Upload_MirrorsSinkIntoSource()
        {
            Write("dst", "up.txt", "u");
            Write("src", "gone.txt", "g");
            // Upload mirrors the other way: sink files reach the source, and files only in the
            // source are removed.
            Run(new Synchronize { Option = SynchronizeOption.Upload });
            Assert.Equal("u", Read("src", "up.txt"));
            Assert.Null(Read("src", "gone.txt"));
        }

        [Theory]
        [InlineData(SynchronizeOption.DownloadAndUpload)]
        [InlineData(SynchronizeOption.UploadAndDownload)]
        public void TwoWay_CopiesBothWaysAndNewerWins(SynchronizeOption option)
        {
            Write("src", "s.txt", "s");
            Write("dst", "d.txt", "d");
            // both.txt is 60 minutes old in the source and 1 minute old in the sink, so the sink's
            // text wins in either order.
            Write("src", "both.txt", "old", 60);
            Write("dst", "both.txt", "new", 1);
            Run(new Synchronize { Option = option });
            Assert.Equal("s", Read("dst", "s.txt"));
            Assert.Equal("d", Read("src", "d.txt"));
            Assert.Equal("new", Read("src", "both.txt"));
            Assert.Equal("new", Read("dst", "both.txt"));
        }

        [Fact]
        public void SourcePathFoundEarlierInItsRoot_StillMirrorsIntoTheSink()
        {
            // The root holds "trj-", so "trj" used to match there and sent the walk to a wrong sink, which hung the job.
            Write("trj", Path.Combine("sub", "a.txt"), "a");
            // The source folder name is a prefix of the root's own folder name, and the files must
            // still land under dst.
            Run(new Synchronize { Option = SynchronizeOption.Download }, "trj");
            Assert.Equal("a", Read("dst", Path.Combine("sub", "a.txt")));
        }

        [Fact]
        public void ArchiveThenRestore_BringsBackFilesInSubfolders()
        {
            Write("src", "a.txt", "version 1", 60);
            Write("src", Path.Combine("sub", "b.txt"), new string('b', 100000), 60);
            // Two archive runs bracket the edit of a.txt. Both files were 60 minutes old before
            // version 2 was written now.
            Run(new Archive { Option = ArchiveOption.EndTime }, "src", "arc");
            Write("src", "a.txt", "version 2");
            Run(new Archive { Option = ArchiveOption.EndTime }, "src", "arc");
            Assert.True(File.Exists(Path.Combine(Dir("arc"), "a.txt")));

            // Restore swaps the sides: the archive is read, the source path gets the files, here as of 30 minutes ago.
            var job = Run(new Archive { Option = ArchiveOption.Restore }, "out", "arc", ignoreNewerThen: DateTime.Now.AddMinutes(-30));
            // With the cutoff 30 minutes ago, the 60-minute-old first version is restored rather
            // than version 2, and the large file in sub comes back whole.
            Assert.Equal("version 1", Read("out", "a.txt"));
            Assert.Equal(new string('b', 100000), Read("out", Path.Combine("sub", "b.txt")));
            Assert.DoesNotContain(job.Protocol, p => p.Item is Error);
            // The restored file keeps the source file's write time, compared as file-time values.
            Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(Dir("src"), "sub", "b.txt")).ToFileTimeUtc(), File.GetLastWriteTimeUtc(Path.Combine(Dir("out"), "sub", "b.txt")).ToFileTimeUtc());
        }

        [Fact]
        public async Task StopJob_EndsARunningJob()
        {
            // 300 files of 10000 characters each keep the job running long enough to be stopped.
            for (var i = 0; i < 300; i++) Write("src", "f" + i + ".txt", new string('x', 10000));
            var job = new SyncJob { Id = 999999, SourceRoot = _root, SourcePath = "src", SinkRoot = _root, SinkPath = "dst", Type = new Synchronize() };
            var run = Api.StartJob(job);
            // Waits up to five seconds for the job to become stoppable. The first stop succeeds,
            // and a stop after the job ended returns false.
            Assert.True(SpinWait.SpinUntil(() => Api.CanStopJob(job.Id), 5000));
            Assert.True(await Api.StopJob(job.Id));
            Assert.False(Api.CanStopJob(job.Id));
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
            Assert.False(await Api.StopJob(job.Id));
        }

        [Fact]
        public void ReplicaId_IsCreatedOnceAndMakesTheFolderCountAsEmpty()
        {
            Directory.CreateDirectory(Dir("r"));
            // A folder without a marker reports Guid.Empty. Creation returns a new id, and later
            // calls return the same one.
            Assert.Equal(Guid.Empty, Api.GetReplicaId(Dir("r")));
            var id = Api.CreateOrGetReplicaId(Dir("r"));
            Assert.NotEqual(Guid.Empty, id);
            Assert.Equal(id, Api.CreateOrGetReplicaId(Dir("r")));
            Assert.Equal(id, Api.GetReplicaId(Dir("r")));
            // The marker alone still counts as an empty folder, while one real file makes it
            // non-empty.
            Assert.True(Api.IsFolderEmpty(Dir("r")));
            Write("r", "a.txt", "a");
            Assert.False(Api.IsFolderEmpty(Dir("r")));
        }
    }
}
