/*
 * Downloads an update package announced by an API event and unpacks it when it is a zip. Prepare
 * reads url and version from the payload, builds a per-application download folder below the
 * machine-wide common application data folder, and keeps the URI only when it is absolute http or
 * https. ExecuteInternal either resumes from an XML state file next to the download or creates a
 * new item that saves the file as "setup" plus the URL's extension. A handler on the item's
 * Stopped event logs every end state; on completion it extracts and checks the archive and shows
 * the update notice only if unpacking succeeded.
 */
using AbApi.Models;
using AlbeLix.Helper;
using MinoDor.Helper;
using AbDownloader.Core;
using AbDownloader.Data;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;

namespace MinoDor.Model.AbApi
{
    public class DefaultDownloadUpdateHandler : AbApiEventHandler
    {
        /// <summary>
        /// Created or restored in ExecuteInternal; its Stopped handler carries the rest of the
        /// flow.
        /// </summary>
        private IDownloadItem _downloadItem;

        private Uri _uri;
        /// <summary>
        /// Last segment of the URL path, and the base name of the XML state file, which is this
        /// name plus ".xml".
        /// </summary>
        private string _stateFileName;
        private string _appName;
        private string _downloadDirectory;

        private string _version;

        /// <summary>
        /// UnzipFile sets this, and the Complete branch reads it straight afterwards to decide
        /// whether the update notice is shown.
        /// </summary>
        private bool _unzipFailed;

        public override void Prepare()
        {
            var data = Data.Data;

            var url = (string)data["url"];
            var version = (string)data["version"];

            _version = version;
            _appName = Data.AppName;
            _downloadDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotia", _appName, "Download");

            // Only absolute http or https URLs pass; a relative path or a file or ftp scheme
            // leaves _uri null, so Validate rejects the event.
            var isValidUrl = Uri.TryCreate(url, UriKind.Absolute, out _uri) && (_uri.Scheme == Uri.UriSchemeHttp || _uri.Scheme == Uri.UriSchemeHttps);

            if (isValidUrl)
            {
                try
                {
                    // A URL path such as /files/app.zip gives app.zip; a path ending in '/' gives
                    // an empty name, which skips the delete below.
                    _stateFileName = Path.GetFileName(_uri.LocalPath);

                    Logger?.Info($"Preparing update. Version: {version}, Filename: {_stateFileName}");

                    if (!string.IsNullOrWhiteSpace(_stateFileName))
                    {
                        var downloadFilePath = Path.Combine(_downloadDirectory, _stateFileName);
                        // Removes a file with that name from the download directory before any
                        // download begins.
                        if (File.Exists(downloadFilePath))
                        {
                            Logger?.Info($"To be downloaded file \"{_stateFileName}\" already exists. Deleting file now");
                            File.Delete(downloadFilePath);
                        }
                    }
                }
                catch (ArgumentException ex)
                {
                    // An ArgumentException from the path calls above clears both fields, so
                    // Validate fails and nothing is downloaded.
                    _uri = null;
                    _stateFileName = null;

                    Logger?.Error($"Error while preparing download for automatic update.", ex);
                }
            }
            else
            {
                _uri = null;
            }
        }

        /// <summary>
        /// Needs a URI that survived Prepare and a non-blank app name and download directory.
        /// </summary>
        public override bool Validate()
        {
            // check if object is filled with new values
            return _uri != null && !string.IsNullOrWhiteSpace(_appName) && !string.IsNullOrWhiteSpace(_downloadDirectory);
        }

        public override void ExecuteInternal()
        {
            // The state file sits beside the download; for app.zip it is app.zip.xml, and if it
            // exists the saved item is loaded and resumed.
            var downloadStateFile = Path.Combine(_downloadDirectory, _stateFileName + ".xml");

            // With no state file, a new item is built whose target is "setup" plus the URL's
            // extension; for app.zip this is setup.zip.
            _downloadItem = !File.Exists(downloadStateFile) ? new DownloadItem(new DownloadItemData(_uri, _downloadDirectory, "setup" + Path.GetExtension(_uri.LocalPath), true)) : DownloadStateSerializer.Deserialize(downloadStateFile);

            // The state is written before the download starts; only the Complete branch deletes
            // it, so every other end state leaves it for a later run.
            DownloadStateSerializer.Serialize(_downloadItem, downloadStateFile);
            _downloadItem.Stopped += (sender, args) =>
            {
                // Every state except Complete only logs; a state not listed here throws from
                // inside the event handler.
                switch (sender.State.State)
                {
                    case DownloadState.Error:
                        Logger?.Error($"Error while downloading an update. File: {sender.DownloadData?.FileName}");
                        break;
                    case DownloadState.FileNotFound:
                        Logger?.Error($"Could not find the update to be downloaded. File: {sender.DownloadData?.FileName}");
                        break;
                    case DownloadState.Stopped:
                        Logger?.Info($"Update download has been stopped. File: {sender.DownloadData?.FileName}");
                        break;
                    case DownloadState.Complete:
                        // The state file is removed first and the archive unpacked next; the
                        // notice is shown only when UnzipFile leaves _unzipFailed false, and a
                        // non-zip download goes straight to the notice.
                        File.Delete(downloadStateFile);

                        UnzipFile(sender.DownloadData);

                        if (_unzipFailed) break;

                        UpdateMessageHelper.ShowUpdateAvailable(_appName, null, Logger);
                        Logger?.Info($"Successfully downloaded file for {_appName} {_version}. File: {sender.DownloadData?.FileName}");
                        break;
                    case DownloadState.UrlNotReachable:
                        Logger?.Error($"Download URL is not reachable. File: {sender.DownloadData?.FileName}");
                        break;
                    case DownloadState.ChecksumMismatch:
                        Logger?.Error($"Checksum of downloaded file is not correct. File: {sender.DownloadData?.FileName}");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
            // The result is handled in the Stopped handler attached above.
            _downloadItem.DownloadAsync();
        }

        /// <summary>
        /// Extracts a .zip download into its own directory, then checks that every entry exists on
        /// disk. First it removes every other file and subfolder in that directory, sparing the
        /// archive. _unzipFailed ends true after an extraction IOException, a failed check or a
        /// corrupt archive. The archive is deleted afterwards unless extraction raised an
        /// IOException or the file could not be opened.
        /// </summary>
        private void UnzipFile(DownloadItemData itemData)
        {
            _unzipFailed = false;
            // The suffix check is case-sensitive, so APP.ZIP counts as a non-zip and is left
            // unpacked, with _unzipFailed false.
            if (!itemData.FileName.EndsWith(".zip")) return;
            CleanDownloadDirectory(itemData);

            var canDelete = true;
            try
            {
                using (var archive = ZipFile.Open(itemData.FileDestination, ZipArchiveMode.Read))
                {
                    try
                    {
                        foreach (var entry in archive.Entries)
                        {
                            var fullname = entry.FullName;

                            // Zip folder entries end in '/', as in "bin/"; the slash is removed
                            // and only the folder is created.
                            if (fullname.EndsWith("/"))
                            {
                                fullname = fullname.Substring(0, fullname.Length - 1);
                                Directory.CreateDirectory(GetEntryPath(itemData.FileDirectory, fullname));
                            }
                            else
                            {
                                // GetEntryPath throws an IOException for an entry that resolves
                                // outside the directory, and the catch below turns that into a
                                // failed extraction.
                                var target = GetEntryPath(itemData.FileDirectory, fullname);
                                Directory.CreateDirectory(Path.GetDirectoryName(target));
                                // ExtractToFile without the overwrite flag throws an IOException
                                // if the file exists; the directory was emptied before this loop.
                                entry.ExtractToFile(target);
                            }
                        }
                    }
                    catch (IOException ioException)
                    {
                        Logger?.Error($"Error while extracting update file. Message: {ioException.Message}");
                        
                        // Keeps the archive when extraction stopped partway.
                        canDelete = false;
                        _unzipFailed = true;
                    }
                }

                // The check runs even after a failed extraction; if it fails, the extracted files
                // are removed again and the archive is kept.
                if (!ValidateUnpackedZip(itemData))
                {
                    Logger?.Error($"Invalid extraction of download: {itemData.FileName}");
                    _unzipFailed = true;
                    CleanDownloadDirectory(itemData);
                }

                if (canDelete) File.Delete(itemData.FileDestination);
            }
            catch (InvalidDataException ex)
            {
                // ZipFile.Open throws InvalidDataException for a file that is not a valid archive;
                // the download then stays on disk and is marked as failed.
                Logger?.Error($"Could not unzip {itemData.FileDestination}");
                _unzipFailed = true;
                Logger?.Error(ex);
            }
            
        }

        /// <summary>
        /// Reopens the archive and confirms that each entry's folder or file exists under the
        /// download directory, stopping at the first missing one; an IOException while reading also
        /// counts as failure.
        /// </summary>
        private bool ValidateUnpackedZip(DownloadItemData itemData)
        {
            var result = true;

            using (var archive = ZipFile.Open(itemData.FileDestination, ZipArchiveMode.Read))
            {
                try
                {
                    foreach (var entry in archive.Entries)
                    {
                        var fullname = entry.FullName;

                        if (fullname.EndsWith("/"))
                        {
                            fullname = fullname.Substring(0, fullname.Length - 1);

                            if (!Directory.Exists(Path.Combine(itemData.FileDirectory, fullname)))
                            {
                                result = false;
                                break;
                            }

                        }
                        else
                        {
                            if (!File.Exists(Path.Combine(itemData.FileDirectory, fullname)))
                            {
                                result = false;
                                break;
                            }

                        }
                    }
                }
                catch (IOException ioException)
                {
                    Logger?.Error($"Error while validating unzipped download. Message: {ioException.Message}");

                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves an entry name against the directory and rejects any result outside it. A
        /// trailing separator is added first so that a sibling such as C:\dl-other is not taken as
        /// inside C:\dl. For example, "..\x.dll" resolves above the base and throws an IOException;
        /// the prefix check ignores case.
        /// </summary>
        private static string GetEntryPath(string directory, string entryName)
        {
            var basePath = Path.GetFullPath(directory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) basePath += Path.DirectorySeparatorChar;

            var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new IOException($"Archive entry points outside of the target directory: {entryName}");

            return fullPath;
        }

        /// <summary>
        /// Empties the download directory, deleting subfolders recursively; a file is kept only if
        /// its full path equals FileDestination exactly (ordinal, case-sensitive). It does nothing
        /// for a null item or a blank or missing directory.
        /// </summary>
        private static void CleanDownloadDirectory(DownloadItemData itemData)
        {
            if (string.IsNullOrWhiteSpace(itemData?.FileDirectory)) return;
            if (!Directory.Exists(itemData.FileDirectory)) return;

            var di = new DirectoryInfo(itemData.FileDirectory);

            foreach (var file in di.GetFiles())
                if (!file.FullName.Equals(itemData.FileDestination)) file.Delete();

            foreach (var dir in di.GetDirectories()) dir.Delete(true);
        }
    }
}
