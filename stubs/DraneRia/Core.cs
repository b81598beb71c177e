// Stand-in for the maker's downloader library DraneRia (not available): the working part
// (DownloadItem, DownloadManager, DownloadStateSerializer). Downloads over HTTP(S) with
// HttpClient; only the members its callers (025 EltaNo, 024 LanneNor.Downloader) use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AlbeLix.Helper;
using AlbeLix.Models;
using DraneRia.Data;

namespace DraneRia.Core
{
    public delegate void DownloadItemEventHandler(IDownloadItem sender, EventArgs e);

    public interface IDownloadItem
    {
        /// <summary>
        /// Raised once when the download has ended, whatever the outcome (see State).
        /// </summary>
        event DownloadItemEventHandler Stopped;

        DownloadItemState State { get; }
        DownloadItemData DownloadData { get; }

        /// <summary>
        /// Starts the download in the background; progress reports (item, content size, bytes so far).
        /// </summary>
        Task DownloadAsync(Action<IDownloadItem, long, long> progress = null);

        void Stop();
    }

    public class DownloadItem : IDownloadItem
    {
        private readonly AppInformation _appInformation;
        private CancellationTokenSource _cancellation;

        public event DownloadItemEventHandler Stopped;

        public DownloadItemState State { get; } = new DownloadItemState();
        public DownloadItemData DownloadData { get; }

        public DownloadItem(DownloadItemData data) : this(null, data) { }

        public DownloadItem(AppInformation appInformation, DownloadItemData data)
        {
            _appInformation = appInformation;
            DownloadData = data ?? throw new ArgumentNullException(nameof(data));
        }

        public Task DownloadAsync(Action<IDownloadItem, long, long> progress = null)
        {
            _cancellation = new CancellationTokenSource();
            State.State = DownloadState.Downloading;
            return Task.Run(() => Download(progress, _cancellation.Token));
        }

        public void Stop() => _cancellation?.Cancel();

        private async Task Download(Action<IDownloadItem, long, long> progress, CancellationToken token)
        {
            try
            {
                if (DownloadData.CreateDirectory) Directory.CreateDirectory(DownloadData.FileDirectory);
                using (var client = new HttpClient())
                {
                    if (_appInformation != null) client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", UserAgentHelper.CreateUserAgentHeaderValue(_appInformation));
                    using (var response = await client.GetAsync(DownloadData.Url, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound) { State.State = DownloadState.NotFound; return; }
                        if ((int)response.StatusCode >= 500) { State.State = DownloadState.RemoteServerError; return; }
                        if (!response.IsSuccessStatusCode) { State.State = DownloadState.ErrorDownloading; return; }

                        long size = response.Content.Headers.ContentLength ?? -1;
                        long done = 0;
                        var buffer = new byte[81920];
                        using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (var output = new FileStream(DownloadData.FileDestination, FileMode.Create, FileAccess.Write))
                        {
                            int read;
                            while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                            {
                                output.Write(buffer, 0, read);
                                done += read;
                                progress?.Invoke(this, size, done);
                            }
                        }
                        State.State = DownloadState.Done;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                State.State = DownloadState.Stopped;
            }
            catch (HttpRequestException)
            {
                State.State = DownloadState.RemoteServerError;
            }
            catch (Exception)
            {
                State.State = DownloadState.ErrorDownloading;
            }
            finally
            {
                Stopped?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Downloads its items one after another. Finished when all are done, NotFound or Error after
    /// the first item that failed, Stopped when stopped.
    /// </summary>
    public class DownloadManager
    {
        private CancellationTokenSource _cancellation;
        private Task _task = Task.CompletedTask;

        public List<IDownloadItem> DownloadItems { get; } = new List<IDownloadItem>();
        public DownloadItemState State { get; } = new DownloadItemState();

        public Task DownloadAsync()
        {
            _cancellation = new CancellationTokenSource();
            State.State = DownloadState.Downloading;
            var token = _cancellation.Token;
            return _task = Task.Run(async () =>
            {
                foreach (var item in DownloadItems.ToList())
                {
                    if (token.IsCancellationRequested) { State.State = DownloadState.Stopped; return; }
                    using (token.Register(item.Stop)) await item.DownloadAsync().ConfigureAwait(false);
                    switch (item.State.State)
                    {
                        case DownloadState.Done: continue;
                        case DownloadState.Stopped: State.State = DownloadState.Stopped; return;
                        case DownloadState.NotFound: State.State = DownloadState.NotFound; return;
                        default: State.State = DownloadState.Error; return;
                    }
                }
                State.State = DownloadState.Finished;
            });
        }

        /// <summary>
        /// Stops the running download and waits up to the given milliseconds for it to end.
        /// </summary>
        public bool StopAndWait(int milliseconds)
        {
            _cancellation?.Cancel();
            return _task.Wait(milliseconds);
        }
    }

    /// <summary>
    /// Keeps what is needed to start a download again in a small text file.
    /// </summary>
    public static class DownloadStateSerializer
    {
        public static void Serialize(IDownloadItem item, string path)
        {
            var data = item.DownloadData;
            File.WriteAllLines(path, new[] { data.Url.AbsoluteUri, data.FileDirectory, data.FileName, data.CreateDirectory.ToString() });
        }

        public static IDownloadItem Deserialize(string path)
        {
            var lines = File.ReadAllLines(path);
            if (lines.Length < 4) throw new InvalidDataException("Invalid download state file: " + path);
            return new DownloadItem(new DownloadItemData(new Uri(lines[0]), lines[1], lines[2], bool.Parse(lines[3])));
        }
    }
}
