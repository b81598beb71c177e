/*
 * Drives the update check and download against a local TestServer whose handler lambda answers
 * each request. CreateManager wires an EltaNoManager over a RemoteUpdateService and a
 * RemoteUpdateEndpoint aimed at the server's Url. Each test then checks the parsed result, the
 * request lines the server recorded and the files left in a per-test folder. Downloads report
 * through a callback, and a test waits on a TaskCompletionSource that takes the first event that
 * is not Downloading, bounded by WithTimeout. Dispose removes the folder afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using AlbeLix.Models;
using CytaLin;
using CytaLin.Commons.Enumerations;
using DraneRia.Core;
using DraneRia.Data;
using EltaNo.Model;
using EltaNo.Model.Enums;
using EltaNo.Model.Models;
using EltaNo.Model.Remote;
using TestHelpers;
using Xunit;

namespace EltaNo.Tests
{
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Static, so every test shares it; all tests write to the same log file in the temp
        /// folder.
        /// </summary>
        private static readonly Log Log = new Log(null, "1", CytaLinLevel.Info, Path.Combine(Path.GetTempPath(), "eltano-tests.log"), logSystemInformation: false, logAppInformation: false);
        private static readonly CultureInfo English = new CultureInfo("en-US");
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own folder;
        /// updates are unpacked here and Dispose deletes it.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "eltano-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// AppId 47 and Version 24.5 reappear in the request path asserted in NoUpdateIsReported,
        /// and Purpose.Full becomes "purpose=full" in its query.
        /// </summary>
        private readonly AppInformation _app = new AppInformation { AppName = "SyncManager", CompanyName = "Tests", AppId = 47, Version = 24.5, Purpose = Purpose.Full, PromoTag = "tag" };

        public void Dispose()
        {
            // A test that never downloads leaves no folder, hence the check; the recursive delete
            // also removes unpacked subfolders.
            if (Directory.Exists(_directory)) Directory.Delete(_directory, true);
        }

        // As AbstractApplication.CheckForUpdate builds it, with the host pointed at the test server.
        private EltaNoManager CreateManager(TestServer server) =>
            new EltaNoManager(Log, new RemoteUpdateService(Log, new RemoteUpdateEndpoint(_app, Log, server.Url, EltaNoFacade.UpdateToken), _directory));

        /// <summary>
        /// Updates("") gives an empty updates array, which the manager reports as no update
        /// available.
        /// </summary>
        private static string Updates(string update) => "{\"meta\":{\"status\":true},\"data\":{\"updates\":[" + update + "]}}";

        /// <summary>
        /// Every entry carries version 24.6, one step above the app's 24.5; productId lets a test
        /// answer for another product, and type picks the kind of update.
        /// </summary>
        private static string Update(int productId, string type, string url) =>
            "{\"product\":{\"name\":\"SyncManager\",\"productId\":" + productId + "},\"type\":\"" + type + "\",\"url\":\"" + url + "\",\"version\":24.6}";

        [Fact]
        public async Task NoUpdateIsReported()
        {
            using (var server = new TestServer(r => TestServer.Text(200, Updates(""))))
            {
                var result = await CreateManager(server).CheckForUpdateAsync(_app, English, false);

                Assert.False(result.IsUpdateAvailable);
                // Requests[0] is the first recorded request line: method, path and query.
                Assert.StartsWith("GET /products/47/programversions/24.5/updates?", server.Requests[0]);
                Assert.Contains("purpose=full", server.Requests[0]);
                // The culture "en-US" is sent lower-cased.
                Assert.Contains("lang=en-us", server.Requests[0]);
            }
        }

        [Fact]
        public async Task UpdateIsDownloadedAndUnpackedThroughDraneRia()
        {
            var zip = new MemoryStream();
            // leaveOpen true keeps the MemoryStream usable once the archive is disposed, which
            // completes the zip, so zip.ToArray() later yields the whole file.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("SyncManager.exe").Open())) writer.Write("new version");
            // Declared first so the handler can read server.Url; the handler only runs on
            // requests, after the constructor has returned.
            TestServer server = null;
            // The file path returns the zip bytes; every other path returns an update whose url
            // points back at that file on this server.
            server = new TestServer(r => r.Url.AbsolutePath == "/files/update_24.6.zip"
                ? (200, zip.ToArray(), null)
                : TestServer.Text(200, Updates(Update(47, "DownloadUpdate", server.Url + "/files/update_24.6.zip"))));
            using (server)
            {
                var manager = CreateManager(server);
                var result = await manager.CheckForUpdateAsync(_app, English, false);
                Assert.True(result.IsUpdateAvailable);
                // The type "DownloadUpdate" maps to UpdateType.DirectDownload.
                Assert.Equal(UpdateType.DirectDownload, result.UpdateType);
                Assert.Equal(24.6, result.UpdateVersion);

                var finished = new TaskCompletionSource<UpdateDownloadEventData>();
                // The callback fires many times while Downloading; TrySetResult keeps only the
                // first other state, and later events do nothing instead of throwing.
                await manager.RetrieveUpdateAsync(_app, English, false, e => { if (e.UpdateDownloadState != UpdateDownloadState.Downloading) finished.TrySetResult(e); });
                var end = await WithTimeout(finished.Task);

                Assert.Equal(UpdateDownloadState.Finished, end.UpdateDownloadState);
                Assert.Equal("new version", File.ReadAllText(Path.Combine(_directory, "SyncManager.exe")));
                // The downloaded archive must be gone once unpacking has finished.
                Assert.False(File.Exists(Path.Combine(_directory, "setup.zip")));
            }
        }

        [Fact]
        public async Task UpdateWithFilesInSubfoldersIsUnpacked()
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("bin/SyncManager.dll").Open())) writer.Write("new library");
            TestServer server = null;
            server = new TestServer(r => r.Url.AbsolutePath == "/files/update.zip"
                ? (200, zip.ToArray(), null)
                : TestServer.Text(200, Updates(Update(47, "DownloadUpdate", server.Url + "/files/update.zip"))));
            using (server)
            {
                var finished = new TaskCompletionSource<UpdateDownloadEventData>();
                // RetrieveUpdateAsync is called without a prior CheckForUpdateAsync and still
                // finds the update.
                await CreateManager(server).RetrieveUpdateAsync(_app, English, false, e => { if (e.UpdateDownloadState != UpdateDownloadState.Downloading) finished.TrySetResult(e); });

                Assert.Equal(UpdateDownloadState.Finished, (await WithTimeout(finished.Task)).UpdateDownloadState);
                Assert.Equal("new library", File.ReadAllText(Path.Combine(_directory, "bin", "SyncManager.dll")));
                Assert.False(File.Exists(Path.Combine(_directory, "setup.zip")));
            }
        }

        [Fact]
        public async Task InterruptedDownloadIsResumedFromItsStateFile()
        {
            var zip = new MemoryStream();
            // An archive with no entries is enough, since only the resumed request and the end
            // state are checked.
            using (new ZipArchive(zip, ZipArchiveMode.Create, true)) { }
            TestServer server = null;
            server = new TestServer(r => r.Url.AbsolutePath == "/files/update.zip"
                ? (200, zip.ToArray(), null)
                : TestServer.Text(200, Updates(Update(47, "DownloadUpdate", server.Url + "/files/update.zip"))));
            using (server)
            {
                Directory.CreateDirectory(_directory);
                // Writes a saved download state before any request, naming a URL with "?session=1"
                // that the update list never gives, with setup.zip in _directory as its target.
                DownloadStateSerializer.Serialize(new DownloadItem(new DownloadItemData(new Uri(server.Url + "/files/update.zip?session=1"), _directory, "setup.zip", true)),
                    Path.Combine(_directory, "update.zip.xml"));

                var finished = new TaskCompletionSource<UpdateDownloadEventData>();
                await CreateManager(server).RetrieveUpdateAsync(_app, English, false, e => { if (e.UpdateDownloadState != UpdateDownloadState.Downloading) finished.TrySetResult(e); });

                Assert.Equal(UpdateDownloadState.Finished, (await WithTimeout(finished.Task)).UpdateDownloadState);
                // Only the saved state holds this URL, so this request shows the download was
                // resumed from the state file rather than from the update list.
                Assert.Contains("GET /files/update.zip?session=1", server.Requests);
            }
        }

        [Fact]
        public async Task ServerErrorsAreReported()
        {
            TestServer server = null;
            // Files answer 500; the update query answers 500 with an HTML body only when lang is
            // de-de; otherwise it lists an update pointing at a file under /files/.
            server = new TestServer(r => r.Url.AbsolutePath.StartsWith("/files/")
                ? TestServer.Text(500, "down")
                : r.QueryString["lang"] == "de-de"
                    ? TestServer.Text(500, "<html>Internal Server Error</html>")
                    : TestServer.Text(200, Updates(Update(47, "downloadupdate", server.Url + "/files/update.exe"))));
            using (server)
            {
                var manager = CreateManager(server);
                // The de-DE request gets the HTML 500, and the check must throw; any exception
                // type passes.
                await Assert.ThrowsAnyAsync<Exception>(() => manager.CheckForUpdateAsync(_app, new CultureInfo("de-DE"), false));

                var stopped = new TaskCompletionSource<UpdateDownloadEventData>();
                // Here every event is taken, so the first event must already be the end state: the
                // 500 on the file is reported through the callback, not thrown.
                await manager.RetrieveUpdateAsync(_app, English, false, e => stopped.TrySetResult(e));
                Assert.Equal(UpdateDownloadState.NotReachable, (await WithTimeout(stopped.Task)).UpdateDownloadState);
            }
        }

        [Fact]
        public async Task ResponseRules()
        {
            // The handler reads answer when each request arrives, so each assignment below changes
            // the next response.
            string answer = null;
            using (var server = new TestServer(r => TestServer.Text(200, answer)))
            {
                var manager = CreateManager(server);
                var previous = Thread.CurrentThread.CurrentCulture;
                // In de-DE the decimal separator is a comma, so this checks that 24.5 still goes
                // out with a dot; finally restores the thread's culture for later tests.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    // Another product's update is no update; the version is sent with a dot in every culture.
                    answer = Updates(Update(48, "downloadupdate", "http://127.0.0.1/u.exe"));
                    Assert.False((await manager.CheckForUpdateAsync(_app, English, false)).IsUpdateAvailable);
                    Assert.Contains("/programversions/24.5/", server.Requests[0]);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = previous;
                }

                // The type "downloadupdatemanually" gives a Redirect whose UpdateUri is the
                // entry's url.
                answer = Updates(Update(47, "downloadupdatemanually", "http://127.0.0.1/buy"));
                var manual = await manager.CheckForUpdateAsync(_app, English, false);
                Assert.True(manual.IsUpdateAvailable);
                Assert.Equal(UpdateType.Redirect, manual.UpdateType);
                Assert.Equal(new Uri("http://127.0.0.1/buy"), manual.UpdateUri);

                answer = Updates(Update(47, "unknown", "http://127.0.0.1/u.exe"));
                var unknown = await manager.CheckForUpdateAsync(_app, English, false);
                Assert.False(unknown.IsUpdateAvailable);
                // An unknown type yields no update and a version of 0 rather than the entry's
                // 24.6.
                Assert.Equal(0d, unknown.UpdateVersion);
            }
        }

        /// <summary>
        /// Task.WhenAny returns whichever finishes first: if the 20000 ms (20 s) delay wins,
        /// Assert.Same fails instead of the test hanging; awaiting the task then gives its result
        /// or rethrows its exception.
        /// </summary>
        private static async Task<T> WithTimeout<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(20000)));
            return await task;
        }
    }
}
