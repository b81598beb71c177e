/*
 * Checks the LogExceptions extensions against a real Log writing to a throwaway file. The only
 * thing observed is the log's buffered items: one per inner exception of a faulted task, and none
 * for a cancelled task.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlbeLix.Extensions.System.Threading.Tasks;
using CytaLin;
using CytaLin.Commons.Enumerations;
using Xunit;

namespace AlbeLix.Extensions.System.Threading.Tests
{
    public class TaskExtensionsTests
    {
        [Fact]
        public void LogsEachExceptionOfAFaultedTaskAndNothingForACancelledOne()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
            var log = new Log(null, null, CytaLinLevel.Info, file, logSystemInformation: false);
            try
            {
                // The token is cancelled before Task.Run, so the task ends cancelled without
                // running its delegate.
                var cts = new CancellationTokenSource();
                cts.Cancel();
                var cancelled = Task.Run(() => { }, cts.Token).LogExceptions(log);
                // Task.Run unwraps the WhenAll task, so the outer task faults with both inner
                // exceptions, and this one task must give two log items.
                var faulted = Task.Run(() => Task.WhenAll(
                    Task.Run(() => throw new InvalidOperationException("first")),
                    Task.Run(() => throw new ArgumentException("second")))).LogExceptions(new CancellationTokenSource(), log);
                var faultedT = Task.FromException<int>(new TimeoutException("third"));

                Assert.Same(faultedT, faultedT.LogExceptions(log));
                Assert.ThrowsAny<Exception>(() => faulted.Wait());
                Assert.True(SpinWait.SpinUntil(() => log.FetchBufferedLogItems().Count >= 3, 5000));
                // Once three items are there, the pause gives a wrongly logged fourth item, such
                // as one for the cancelled task, time to appear before the exact count is checked.
                Thread.Sleep(200);

                var items = log.FetchBufferedLogItems();
                Assert.Equal(3, items.Count);
                Assert.Contains(items, i => i.Contains("InvalidOperationException: first"));
                Assert.Contains(items, i => i.Contains("ArgumentException: second"));
                Assert.Contains(items, i => i.Contains("TimeoutException: third"));
                Assert.True(cancelled.IsCanceled);
            }
            finally
            {
                log.Shutdown();
                File.Delete(file);
            }
        }
    }
}
