/*
 * Tests a folder sync engine between two temporary folders, "left" and "right", with a
 * configuration folder beside them that keeps the sync database between runs. Each test writes or
 * changes files, calls Sync one or more times, and then checks both sides for copies, deletions,
 * renames and folder moves in the chosen direction. Every Sync call builds a new job and engine
 * over the same configuration folder, so a later run sees what earlier runs recorded. The last
 * test checks only that a directory hash ignores a change of a file's access time.
 */
using System;
using System.IO;
using System.Threading;
using TalnoRex;
using TalnoRex.Enums;
using TalnoRex.Synchronisation;
using Xunit;

namespace TalnoRex.Tests
{
    public class LegacySyncTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own root folder, both
        /// sides and its own database.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "trx-" + Guid.NewGuid().ToString("N"));
        private string L => Path.Combine(_root, "left");
        private string R => Path.Combine(_root, "right");

        public LegacySyncTests()
        {
            Directory.CreateDirectory(L);
            Directory.CreateDirectory(R);
            // The cfg folder is never cleared between Sync calls in one test, which is how the
            // second and third runs know what the first run saw.
            Directory.CreateDirectory(Path.Combine(_root, "cfg"));
        }

        /// <summary>
        /// The recursive delete removes both sides and the database together.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// The parent folders are created first, so nested names such as sub/b.txt work. The write
        /// time is set ageMinutes into the past: with 10, a file is dated ten minutes ago, and a
        /// later rewrite with the default 0 is newer than the first copy.
        /// </summary>
        private void Write(string dir, string name, string text, int ageMinutes = 0)
        {
            var path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-ageMinutes));
        }

        /// <summary>
        /// A missing file reads as null, so Assert.Null checks that the file is absent.
        /// </summary>
        private string Read(string dir, string name) => File.Exists(Path.Combine(dir, name)) ? File.ReadAllText(Path.Combine(dir, name)) : null;

        /// <summary>
        /// One run with a fresh engine over the same SyncDB, as the program does per start.
        /// </summary>
        private void Sync(SyncDirection direction)
        {
            var job = new SyncObject
            {
                BaseFolder = L, TargetFolder = R, Direction = direction, CancelToken = CancellationToken.None,
                ConfigurationPath = Path.Combine(_root, "cfg") + Path.DirectorySeparatorChar
            };
            // The error handler keeps the exception it receives, and the test fails after
            // SyncFolders if the engine reported any error. InitDatabase has to run before
            // SyncFolders on the same job.
            var engine = new SyncEngine(null);
            Exception error = null;
            engine.UnexpectedError += (m, e) => error = e;
            engine.InitDatabase(job);
            engine.SyncFolders(job);
            Assert.Null(error);
        }

        [Fact]
        public void LeftToRight_CopiesNewChangedDeletedAndRenamedFiles()
        {
            Write(L, "a.txt", "a", 10);
            Write(L, Path.Combine("sub", "b.txt"), "b", 10);
            Sync(SyncDirection.LEFTTORIGHT);
            Assert.Equal("a", Read(R, "a.txt"));
            Assert.Equal("b", Read(R, Path.Combine("sub", "b.txt")));

            // The second round changes one file, renames another inside sub, adds a new one and
            // puts an extra file on the right side only.
            Write(L, "a.txt", "a2");
            File.Move(Path.Combine(L, "sub", "b.txt"), Path.Combine(L, "sub", "c.txt"));
            Write(L, "new.txt", "n");
            Write(R, "only-right.txt", "x");
            Sync(SyncDirection.LEFTTORIGHT);
            Assert.Equal("a2", Read(R, "a.txt"));
            Assert.Equal("b", Read(R, Path.Combine("sub", "c.txt")));
            Assert.Null(Read(R, Path.Combine("sub", "b.txt")));
            Assert.Equal("n", Read(R, "new.txt"));
            // In left-to-right mode a file found only on the right is deleted there and is not
            // copied to the left.
            Assert.Null(Read(R, "only-right.txt"));
            Assert.Null(Read(L, "only-right.txt"));

            // Moving the whole folder should move it on the right as well, leaving no old sub
            // folder behind.
            Directory.Move(Path.Combine(L, "sub"), Path.Combine(L, "moved"));
            Sync(SyncDirection.LEFTTORIGHT);
            Assert.Equal("b", Read(R, Path.Combine("moved", "c.txt")));
            Assert.False(Directory.Exists(Path.Combine(R, "sub")));
        }

        [Fact]
        public void Bidirectional_RenamesAFolderOnceBesideOtherChanges()
        {
            Write(L, Path.Combine("sub", "b.txt"), "b", 10);
            Sync(SyncDirection.BIDIRECTIONAL);
            // The rename is planned in the forward pass, the copies from the right after it.
            Directory.Move(Path.Combine(L, "sub"), Path.Combine(L, "moved"));
            // The two new right-side files show that copies to the left still happen when a folder
            // rename is also planned in the same run.
            Write(R, "r1.txt", "1");
            Write(R, "r2.txt", "2");
            Sync(SyncDirection.BIDIRECTIONAL);
            Assert.Equal("b", Read(R, Path.Combine("moved", "b.txt")));
            Assert.False(Directory.Exists(Path.Combine(R, "sub")));
            Assert.Equal("1", Read(L, "r1.txt"));
            Assert.Equal("2", Read(L, "r2.txt"));
        }

        [Fact]
        public void LeftToRight_CreatesAnEmptyFolder()
        {
            Directory.CreateDirectory(Path.Combine(L, "empty"));
            Sync(SyncDirection.LEFTTORIGHT);
            Assert.True(Directory.Exists(Path.Combine(R, "empty")));
        }

        [Fact]
        public void LeftToRight_RemovesADeletedFolderWhenNothingElseChanged()
        {
            Write(L, Path.Combine("gone", "g.txt"), "g", 10);
            Sync(SyncDirection.LEFTTORIGHT);
            Directory.Delete(Path.Combine(L, "gone"), true);
            Sync(SyncDirection.LEFTTORIGHT);
            Assert.False(Directory.Exists(Path.Combine(R, "gone")));
        }

        [Fact]
        public void RightToLeft_MirrorsTheTargetFolder()
        {
            // Files exist on both sides before the first run, so the test shows that right-to-left
            // removes the left-only file instead of copying it.
            Write(R, "r.txt", "r", 10);
            Write(L, "l.txt", "l", 10);
            Sync(SyncDirection.RIGHTTOLEFT);
            Assert.Equal("r", Read(L, "r.txt"));
            Assert.Null(Read(L, "l.txt"));
            Assert.Null(Read(R, "l.txt"));
        }

        [Fact]
        public void Bidirectional_SpreadsNewChangedAndDeletedFilesBothWays()
        {
            Write(L, "l.txt", "l", 10);
            Write(R, Path.Combine("sub", "r.txt"), "r", 10);
            Sync(SyncDirection.BIDIRECTIONAL);
            Assert.Equal("l", Read(R, "l.txt"));
            Assert.Equal("r", Read(L, Path.Combine("sub", "r.txt")));

            // The SyncDB remembers the first run, so a file gone from one side is a deletion, not a new file on the other.
            File.Delete(Path.Combine(L, "l.txt"));
            Write(R, Path.Combine("sub", "r.txt"), "r2");
            // m.txt starts on the left only. Its later rename on the right must arrive on the left
            // as m2.txt, with no m.txt left over.
            Write(L, "m.txt", "m", 10);
            Sync(SyncDirection.BIDIRECTIONAL);
            Assert.Null(Read(R, "l.txt"));
            Assert.Equal("r2", Read(L, Path.Combine("sub", "r.txt")));

            File.Move(Path.Combine(R, "m.txt"), Path.Combine(R, "m2.txt"));
            Sync(SyncDirection.BIDIRECTIONAL);
            Assert.Equal("m", Read(L, "m2.txt"));
            Assert.Null(Read(L, "m.txt"));
        }

        [Fact]
        public void DirectoryHash_StaysWhenAFileIsOnlyRead()
        {
            Write(L, "a.txt", "a", 10);
            var hash = TalnoRex.Database.DBDirectoryInfo.GetDirectoryHash(new ZetaLongPaths.ZlpDirectoryInfo(L));
            // Only the access time changes, one day ahead, so the two hashes have to stay equal.
            File.SetLastAccessTime(Path.Combine(L, "a.txt"), DateTime.Now.AddDays(1));
            Assert.Equal(hash, TalnoRex.Database.DBDirectoryInfo.GetDirectoryHash(new ZetaLongPaths.ZlpDirectoryInfo(L)));
        }
    }
}
