// Stand-in for the maker's downloader library DraneRia (not available): the data part
// (DownloadItemData, DownloadState, DownloadItemState). Only the members its callers
// (025 EltaNo, 024 LanneNor.Downloader) use.
using System;
using System.IO;

namespace DraneRia.Data
{
    public enum DownloadState
    {
        None,
        Downloading,
        Stopped,
        Done,
        NotFound,
        RemoteServerError,
        ErrorDownloading,
        ChecksumError,
        Finished,
        Error
    }

    /// <summary>
    /// Holder of the current state, shared by items and the manager.
    /// </summary>
    public class DownloadItemState
    {
        public DownloadState State { get; internal set; } = DownloadState.None;
    }

    /// <summary>
    /// Where a file comes from and where it goes.
    /// </summary>
    public class DownloadItemData
    {
        public Uri Url { get; }
        public string FileDirectory { get; }
        public string FileName { get; }
        public bool CreateDirectory { get; }
        public string FileDestination => Path.Combine(FileDirectory, FileName);

        public DownloadItemData(Uri url, string fileDirectory, string fileName, bool createDirectory)
        {
            Url = url ?? throw new ArgumentNullException(nameof(url));
            FileDirectory = fileDirectory;
            FileName = fileName;
            CreateDirectory = createDirectory;
        }
    }
}
