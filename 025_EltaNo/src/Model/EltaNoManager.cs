/*
 * Checks for and downloads updates through the remote update service, running each blocking
 * service call on a worker task. When a download reports Finished and the file ends in ".zip", the
 * archive is unpacked into its FileDirectory after that folder is cleared of everything except the
 * archive itself. Each entry is then checked on disk. The archive is deleted only when extraction
 * raised no IOException. Every progress event, including the finished one, reaches the caller's
 * callback after any unpacking. Every entry path is resolved through GetEntryPath, which refuses
 * paths leaving the target folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using AlbeLix.Models;
using EltaNo.Model.Enums;
using EltaNo.Model.Helper;
using EltaNo.Model.Interfaces;
using EltaNo.Model.Models;
using Action = System.Action;

namespace EltaNo.Model
{
    public class EltaNoManager : IEltaNoManager
    {
        private readonly Remote.Interfaces.IRemoteUpdateService _remoteUpdateService;
        private readonly CytaLin.Commons.Interfaces.ICytaLin _logger;

        public EltaNoManager(CytaLin.Commons.Interfaces.ICytaLin logger, Remote.Interfaces.IRemoteUpdateService remoteUpdateService)
        {
            EltaNoGuard.ThrowIfNull(logger, nameof(logger));
            EltaNoGuard.ThrowIfNull(remoteUpdateService, nameof(remoteUpdateService));

            _remoteUpdateService = remoteUpdateService;
            _logger = logger;
        }

        /// <summary>
        /// The synchronous CheckForUpdate runs on a Task factory task, and ConfigureAwait(false)
        /// lets the continuation resume on any thread rather than the caller's context.
        /// </summary>
        public async Task<UpdateCheckResult> CheckForUpdateAsync(AppInformation appInformation, System.Globalization.CultureInfo language, bool debug)
        {
            return await Task<UpdateCheckResult>.Factory.StartNew(() =>
            {
                return _remoteUpdateService.CheckForUpdate(appInformation, language, debug);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// progressCallback must not be null, because it is invoked on the worker thread for every
        /// event; for Finished it runs only after UnzipFile returns, so the caller sees extracted
        /// files.
        /// </summary>
        public async Task RetrieveUpdateAsync(AppInformation appInformation, System.Globalization.CultureInfo language, bool debug, Action<UpdateDownloadEventData> progressCallback)
        {
            await Task.Factory.StartNew(() =>
            {
                _remoteUpdateService.DownloadUpdate(appInformation, language, debug, data =>
                {
                    switch (data.UpdateDownloadState)
                    {
                        case UpdateDownloadState.Finished:
                            UnzipFile(data);
                            break;
                        default:
                            break;
                    }

                    progressCallback.Invoke(data);
                });
            }).ConfigureAwait(false);
        }

        private void UnzipFile(UpdateDownloadEventData itemData)
        {
            // EndsWith here is case-sensitive, so "update.ZIP" is skipped and left as downloaded.
            if (!itemData.FileName.EndsWith(".zip")) return;
            // Clearing first keeps files from an earlier extraction from remaining and from
            // satisfying the later existence check.
            CleanDownloadDirectory(itemData);

            // Tracks only IOExceptions raised while extracting, and decides whether the archive is
            // deleted.
            bool validUnpacking = true;

            try
            {
                using (var archive = ZipFile.Open(itemData.FileDestination, ZipArchiveMode.Read))
                {
                    try
                    {
                        foreach (var entry in archive.Entries)
                        {
                            string path = entry.FullName;

                            // Directory entries end in "/", for example "bin/", which is trimmed
                            // to "bin" before resolving.
                            if (path.EndsWith("/"))
                            {
                                path = path.Substring(0, path.Length - 1);
                                Directory.CreateDirectory(GetEntryPath(itemData.FileDirectory, path));
                            }
                            else
                            {
                                string target = GetEntryPath(itemData.FileDirectory, path);
                                // File entries can appear without a preceding directory entry, so
                                // the parent folder is created first.
                                Directory.CreateDirectory(Path.GetDirectoryName(target));
                                // ExtractToFile does not overwrite, so a duplicate entry name
                                // throws an IOException that ends extraction at that entry.
                                entry.ExtractToFile(target);
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        // Escaping entry paths reported by GetEntryPath also land here, leaving a
                        // partial extraction that validation then rejects.
                        _logger.Error("Error while extracting update file. Message: " + ex.Message);
                        validUnpacking = false;
                    }
                }

                // Reopens the archive and confirms every entry exists; on failure the partial
                // output is removed.
                if (!ValidateUnpackedZip(itemData))
                {
                    _logger.Error("Invalid extraction of download: " + itemData.FileName);

                    // remove extraction if needed
                    CleanDownloadDirectory(itemData);
                }

                if (validUnpacking) File.Delete(itemData.FileDestination);
            }
            catch (InvalidDataException ex)
            {
                // Reached for a corrupt archive; the archive file is left in place.
                _logger.Error("Could not unzip " + itemData.FileDestination);
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns false at the first missing file or folder, or on an IOException; it checks
        /// existence only, not contents or sizes.
        /// </summary>
        private bool ValidateUnpackedZip(UpdateDownloadEventData itemData)
        {
            bool validUnpacking = true;

            using (var archive = ZipFile.Open(itemData.FileDestination, ZipArchiveMode.Read))
            {
                try
                {
                    foreach (var entry in archive.Entries)
                    {
                        string path = entry.FullName;

                        if (path.EndsWith("/"))
                        {
                            path = path.Substring(0, path.Length - 1);

                            // check if directory exists
                            if (!Directory.Exists(GetEntryPath(itemData.FileDirectory, path)))
                            {
                                validUnpacking = false;
                                break;
                            }
                        }
                        else
                        {
                            // check if file exists
                            if (!File.Exists(GetEntryPath(itemData.FileDirectory, path)))
                            {
                                validUnpacking = false;
                                break;
                            }
                        }
                    }
                }
                catch (IOException ex)
                {
                    _logger.Error("Error while validating unzipped download. Message: " + ex.Message);
                    validUnpacking = false;
                }
            }

            return validUnpacking;
        }

        /// <summary>
        /// With base "C:\dl", entry "..\x.txt" resolves to "C:\x.txt", which lacks the "C:\dl\"
        /// prefix and throws; the trailing separator also stops "C:\dl2\x" from matching.
        /// </summary>
        private static string GetEntryPath(string baseDirectory, string entryPath)
        {
            string root = Path.GetFullPath(baseDirectory);
            string rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(rootWithSeparator, entryPath));

            // The second test allows an entry that resolves to the root folder itself, such as
            // ".".
            if (!fullPath.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(fullPath, rootWithSeparator.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Archive entry points outside of the target directory: " + entryPath);
            }

            return fullPath;
        }

        /// <summary>
        /// Does nothing for null data, a blank FileDirectory or a missing folder; otherwise it
        /// deletes top-level files and recursively deletes all subfolders.
        /// </summary>
        private static void CleanDownloadDirectory(UpdateDownloadEventData itemData)
        {
            if (string.IsNullOrWhiteSpace(itemData?.FileDirectory) || !Directory.Exists(itemData.FileDirectory)) return;
            var info = new DirectoryInfo(itemData.FileDirectory);

            foreach (var file in info.GetFiles())
            {
                // The archive survives only if FileDestination equals the file's full path
                // exactly, including case.
                if (!file.FullName.Equals(itemData.FileDestination)) file.Delete();
            }

            foreach (var dir in info.GetDirectories()) dir.Delete(true);
        }
    }
}
