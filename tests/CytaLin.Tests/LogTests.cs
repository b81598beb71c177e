/*
 * Drives Log end to end against a file in a per-test temp folder. The tests cover size-based
 * rolling with a kept file count, level filtering and the ring of buffered items, writing every
 * queued line on Shutdown, unlocking the file for readers, restarting under a named logger, and
 * the app information written at start-up.
 */
using System;
using System.IO;
using System.Linq;
using AlbeLix.Models;
using CytaLin;
using CytaLin.Commons.Enumerations;
using Xunit;

// log4net's default repository is shared by every Log of the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CytaLin.Tests
{
    public class LogTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cytalin-" + Guid.NewGuid().ToString("N"));
        private string LogFile => Path.Combine(_dir, "logfile.log");

        public LogTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// App information is written only when an app is passed; every log in these tests uses the
        /// same file name in the per-test folder.
        /// </summary>
        private Log NewLog(CytaLinLevel level, int buffer = 50, int count = -1, int sizeMb = -1, AppInformation app = null)
            => new Log(app, "1.2.3", level, LogFile, buffer, count, sizeMb, logSystemInformation: false, logAppInformation: app != null);

        [Fact]
        public async System.Threading.Tasks.Task RollsFilesBySizeAndKeepsTheGivenCount()
        {
            // 900 lines of 4000 characters are about 3.6 MB, so 1 MB files would need at least
            // four; a count of 2 leaves only the current file and two rolled ones.
            var log = NewLog(CytaLinLevel.Info, count: 2, sizeMb: 1);
            var line = new string('x', 4000);
            for (var i = 0; i < 900; i++) log.Info(line);
            await log.Flush();
            log.Shutdown();

            var files = Directory.GetFiles(_dir).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "logfile.1.log", "logfile.2.log", "logfile.log" }, files);
            // A file may pass 1 MB by about one line, which is what the 4200-byte margin allows.
            Assert.All(Directory.GetFiles(_dir), f => Assert.True(new FileInfo(f).Length <= 1024 * 1024 + 4200));
            Assert.Equal(CytaLinStatus.ShutDown, log.Status);
            Assert.False(log.IsInitialized);
        }

        [Fact]
        public void FiltersByLevelAndBuffersTheLastItems()
        {
            var log = NewLog(CytaLinLevel.Warn, buffer: 3);
            try
            {
                log.Debug("debug");
                log.Info("info");
                log.Warn("warn");
                for (var i = 1; i <= 3; i++) log.Error("error " + i);
                log.Fatal("fatal");

                var items = log.FetchBufferedLogItems();
                // At level Warn, debug and info are dropped, which leaves warn, three errors and
                // fatal; a buffer of 3 keeps the last three: error 2, error 3 and fatal.
                Assert.Equal(3, items.Count);
                Assert.Contains("error 2", items[0]);
                Assert.Contains("[FATAL]", items[2]);
                Assert.Same(log, Log.Instance);
            }
            finally
            {
                log.Shutdown();
            }
            // After Shutdown the buffer is empty, and a further log call must not throw.
            Assert.Empty(log.FetchBufferedLogItems());
            log.Error("after shutdown is swallowed");
        }

        [Fact]
        public void ShutdownWritesEveryQueuedLine()
        {
            // Three runs, as the first shutdown is compiled on the way and may leave the writer time.
            for (var run = 1; run <= 3; run++)
            {
                var log = NewLog(CytaLinLevel.Info);
                for (var i = 0; i < 100; i++) log.Info("line " + i);
                log.Shutdown();
                // Every run appends to the same file, so it holds 100, then 200, then 300 lines;
                // with system and app information off, only the logged lines count.
                Assert.Equal(run * 100, File.ReadAllLines(LogFile).Length);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task UnlockLetsTheFileBeReadAndLockTakesItBack()
        {
            var log = NewLog(CytaLinLevel.Debug);
            try
            {
                log.Unlock();
                Assert.True(log.IsUnlocked);
                log.Info("while unlocked");
                await log.Flush();
                // FileShare.ReadWrite lets this reader open the file while the log may still have
                // it open for writing.
                using (var reader = new StreamReader(new FileStream(log.Target, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    Assert.Contains("while unlocked", reader.ReadToEnd());

                log.Lock();
                Assert.False(log.IsUnlocked);
                Assert.Equal(CytaLinStatus.Initialized, log.Status);
            }
            finally
            {
                log.Shutdown();
            }
        }

        [Fact]
        public void StartsAgainWithTheSameNamedLoggerAfterShutdown()
        {
            // Shutdown must release the logger name, so a second Log with the same name reaches
            // Initialized again.
            new Log(null, "1.2.3", CytaLinLevel.Info, LogFile, loggerName: "Named", logSystemInformation: false, logAppInformation: false).Shutdown();
            var log = new Log(null, "1.2.3", CytaLinLevel.Info, LogFile, loggerName: "Named", logSystemInformation: false, logAppInformation: false);
            Assert.Equal(CytaLinStatus.Initialized, log.Status);
            log.Shutdown();
        }

        [Fact]
        public void WritesTheAppInformation()
        {
            var app = new AppInformation { AppName = "SyncManager", Version = 24.01 };
            app.Features.Expires = true;
            app.AdditionalParameters["mode"] = "silent";
            var log = NewLog(CytaLinLevel.Info, app: app);
            try
            {
                // Nothing is logged in this test, so these items come from the constructor: the
                // version passed in, the app's fields, its nested features and each additional
                // parameter by key.
                var items = string.Join("", log.FetchBufferedLogItems());
                Assert.Contains("TorteTro-Version: 1.2.3", items);
                Assert.Contains("AppInformation.AppName: SyncManager", items);
                Assert.Contains("AppInformation.AppFeatures.Expires: True", items);
                Assert.Contains("AppInformation.AdditionalParameters.mode: silent", items);
            }
            finally
            {
                log.Shutdown();
            }
        }
    }
}
