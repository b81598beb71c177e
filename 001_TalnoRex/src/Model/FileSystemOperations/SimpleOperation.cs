/*
 * Carries out single file-system steps of a sync job and records each outcome in the job's
 * protocol. CheckFile decides whether a file needs work by comparing it with its mirrored
 * counterpart; TransferFile then copies it (Synchronize mode) or stores or restores it as an
 * LZ4-compressed zip entry (Archive mode), while DeleteFile, DeleteFolder and CreateFolder handle
 * removals and folders. Each step that finishes a file's handling adds one ProtocolItem and
 * atomically increments Status.ProcessedOperationCounter together. Archive entries are named after
 * the last part of the mirrored path, and restoring parses those names as UTC file times.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using DorvoTia.Util;
using CytaLin;
using TalnoRex.Model.DataTransferObject;
using TalnoRex.Model.DataTransferObject.Protocol;
using TalnoRex.Model.DataTransferObject.Sync;
using Ionic.Zip;
using LZ4;
using ZipFile = Ionic.Zip.ZipFile;
using Microsoft.Win32.SafeHandles;
using ZetaLongPaths;
using FileInfo = TalnoRex.Model.DataTransferObject.FileInfo;
using Action = TalnoRex.Model.DataTransferObject.Protocol.Action;

namespace TalnoRex.Model.FileSystemOperations
{
    class SimpleOperation
    {
        /// <summary>
        /// Chunk size for copying into and out of LZ4 streams.
        /// </summary>
        private const int BufferSize = 1024;

        /// <summary>
        /// Returns the file to transfer, or null when nothing is to be done. A missing counterpart
        /// returns the file unchanged; in a two-way Synchronize mode a newer counterpart returns a
        /// FileInfo wrapping that counterpart instead, so the copy runs the other way. Otherwise
        /// any difference between the two write times, newer or older, returns the file. Each null
        /// result is logged and counted here.
        /// </summary>
        public static FileInfo CheckFile(SyncJob syncJob, FileInfo file)
        {
            var otherSide = new ZlpFileInfo(Helper.GetMirroingPath(file, syncJob));

            if (!otherSide.Exists)
                return file;

            syncJob.Status.LastTouchedFile = file.Name;

            // The counterpart's time is taken in UTC; the file's own time is converted at the
            // comparison below.
            var fileTime = otherSide.LastWriteTime.ToUniversalTime();
            var messureFileTime = file.LastWriteTime;

            var synchronize = syncJob.Type as Synchronize;
            if (synchronize?.Option == SynchronizeOption.DownloadAndUpload ||
                synchronize?.Option == SynchronizeOption.UploadAndDownload)
            {
                // Example: file written at 10:00 UTC, counterpart at 10:05 UTC, so the counterpart
                // is returned as the file to copy.
                if (file.LastWriteTime.ToUniversalTime() < otherSide.LastWriteTime.ToUniversalTime())
                    return new FileInfo { ZlpFileInfo = otherSide };
            }

            // Prepared as UpToDate and only logged if no branch below returns first.
            var item = new ProtocolItem { Path = file.FullName, Method = "CheckFile", Item = new Information() { Action = Action.Skipped, Type = InformationType.UpToDate } };

            // In Restore mode the file is a zip archive, and its comparison time comes from the
            // entry GetRightZipEntry picks, not from the archive's own write time.
            if ((syncJob.Type as Archive)?.Option == ArchiveOption.Restore)
            {
                using (var archive = new ZipFile(file.FullName))
                {
                    var entry = GetRightZipEntry(syncJob, archive);
                    // No entry at or before IgnoreNewerThen, so the file is skipped as TimeFilter.
                    if (entry == null)
                    {
                        item.Item = new Information { Action = Action.Skipped, Type = InformationType.TimeFilter };
                        syncJob.Protocol.Add(item);
                        Interlocked.Increment(ref syncJob.Status.ProcessedOperationCounter);
                        return null;
                    }
                    messureFileTime = DateTime.FromFileTimeUtc(long.Parse(entry.FileName));
                }
            }
            // Exact equality is required; any drift makes the file count as changed.
            if (messureFileTime.ToUniversalTime() != fileTime.ToUniversalTime())
            {
                return file;
            }

            syncJob.Protocol.Add(item);
            Interlocked.Increment(ref syncJob.Status.ProcessedOperationCounter);
            return null;
        }

        /// <summary>
        /// Deletes a folder tree and records the result. A folder that no longer exists returns
        /// early, but the finally block still adds the item, with Item left null, and counts it.
        /// </summary>
        public static void DeleteFolder(SyncJob syncJob, ZlpDirectoryInfo directory)
        {
            var item = new ProtocolItem { Path = directory.FullName, Method = "DeleteFolder" };
            try
            {
                if (!ZlpIOHelper.DirectoryExists(directory.FullName))
                    return;

                // Attributes are reset through Helper before the recursive delete.
                Helper.SetAttributesNormal(directory);
                ZlpIOHelper.DeleteDirectory(directory.FullName, true);

                item.Item = new Success() { Action = Action.Deleted, Type = SuccessType.Folder };
            }
            catch (Exception e)
            {
                // Failures are logged and recorded as Unknown instead of propagating.
                Log.Instance.Info(nameof(SimpleOperation) + ": DeleteFolder", e);
                item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.Unknown };
            }
            finally
            {
                syncJob.Protocol.Add(item);
                Interlocked.Increment(ref syncJob.Status.ProcessedOperationCounter);
            }
        }

        /// <summary>
        /// Copies, archives or restores one file to its mirrored path and records exactly one
        /// protocol item whatever happens. Known Win32 error codes become specific Error types;
        /// anything else is logged and recorded as Unknown.
        /// </summary>
        public static void TransferFile(SyncJob syncJob, FileInfo file, Api.ShadowCopyApi api)
        {
            var item = new ProtocolItem { Path = file.FullName, Method = "TransferFile" };
            try
            {
                syncJob.Status.LastTouchedFile = file.Name;

                var target = Helper.GetMirroingPath(file, syncJob);
                var path = ZlpPathHelper.GetDirectoryPathNameFromFilePath(target);

                // Each helper returns null unless syncJob.Type is its own mode, so the ?? chain
                // runs only the matching one; with neither mode set, Item stays null.
                item.Item = item.Item ?? TransferFileArchive(syncJob.Type as Archive, syncJob, file, path, target, api);
                item.Item = item.Item ?? TransferFileSynchronize(syncJob.Type as Synchronize, file, path, target, api);
            }
            catch (Win32Exception e)
            {
                //ERROR_DISK_FULL
                if (e.NativeErrorCode == 0x70 || e.NativeErrorCode == 0x27)
                {
                    item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.DiskFull };
                    // Returning inside catch still runs finally, so the error is recorded and
                    // counted.
                    return;
                }
                //ERROR_ACCESS_DENIED
                if (e.NativeErrorCode == 0x5)
                {
                    item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.AccessDenied };
                    return;
                }
                //ERROR_PATH_NOT_FOUND
                if (e.NativeErrorCode == 0x3)
                {
                    item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.NotFound };
                    return;
                }
                //ERROR_SHARING_VIOLATION
                if (e.NativeErrorCode == 0x20)
                {
                    item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.ExclusiveOpened };
                    return;
                }
	            // Unmapped native codes are logged before being recorded as Unknown.
	            Log.Instance.Info(nameof(SimpleOperation) + ": TransferFile", e);
                item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.Unknown };
            }
            catch (Exception e)
            {
                Log.Instance.Info(nameof(SimpleOperation) + ": TransferFile", e);
                item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.Unknown };
            }
            finally
            {
                syncJob.Protocol.Add(item);
                Interlocked.Increment(ref syncJob.Status.ProcessedOperationCounter);
            }
        }

        /// <summary>
        /// Creates the target folder if needed and copies over any existing file. On access denied
        /// (0x5), when a ShadowCopyApi is supplied, file.ZlpFileInfo is replaced by what
        /// api.GetBackupedFile returns and the copy is tried once more, logged as ShadowCopied. Any
        /// other error, or no api, is rethrown for TransferFile to map.
        /// </summary>
        private static IProtocol TransferFileSynchronize(Synchronize synchronize, FileInfo file, string path, string target, Api.ShadowCopyApi api)
        {
            if (synchronize == null) return null;

            if (!ZlpIOHelper.DirectoryExists(path))
            {
                ZlpIOHelper.CreateDirectory(path);
            }
            try
            {
                ZlpIOHelper.CopyFile(file.FullName, target, true);
                return new Success() {Action = Action.Transfered, Type = SuccessType.Copied};
            }
            catch (Win32Exception e)
            {
                if (e.NativeErrorCode != 0x5 || api == null) throw;

                // GetBackupedFile takes a ZlpFileInfo, so one is built from FullName when only
                // FileEntry is set.
                file.ZlpFileInfo = file.ZlpFileInfo ?? new ZlpFileInfo(file.FullName);

                file.ZlpFileInfo = api.GetBackupedFile(file.ZlpFileInfo);
                ZlpIOHelper.CopyFile(file.FullName, target, true);
                return new Success() {Action = Action.Transfered, Type = SuccessType.ShadowCopied};
            }
        }

        /// <summary>
        /// Returns null outside Archive mode. Restore unpacks the entry chosen by IgnoreNewerThen
        /// and reports TimeFilter when none qualifies; otherwise the file is added to the zip at
        /// path, reported as UpToDate when an entry of that name already exists.
        /// </summary>
        private static IProtocol TransferFileArchive(Archive archive, SyncJob syncJob,  FileInfo file, string path, string target, Api.ShadowCopyApi api)
        {
            if (archive == null) return null;
            
            if (archive.Option == ArchiveOption.Restore)
            {
                if (UnZipFile(syncJob, file, target))
                {
                    return new Success() { Action = Action.Restored, Type = SuccessType.File };
                }
                return new Information() { Action = Action.Skipped, Type = InformationType.TimeFilter };
            }

            // path is passed on as the zip file name, so its parent folder must exist before the
            // archive is saved.
            var dir = new DirectoryInfo(ZlpPathHelper.GetParentPath(path));
            if (!dir.Exists)
            {
                dir.Create();
            }

            if (ZipFile(file, path, target))
            {
                return new Success() { Action = Action.Archived, Type = SuccessType.File };
            }
            return new Information() { Action = Action.Skipped, Type = InformationType.UpToDate };
        }

        /// <summary>
        /// Deletes one file; a file already gone is recorded as Missing rather than failing.
        /// </summary>
        public static void DeleteFile(SyncJob syncJob, FileInfo file)
        {
            var item = new ProtocolItem { Path = file.FullName, Method = "DeleteFile" };
            try
            {
                if (ZlpIOHelper.FileExists(file.FullName))
                {
                    ZlpIOHelper.DeleteFile(file.FullName);

                    item.Item = new Success() { Action = Action.Deleted, Type = SuccessType.File };
                    // Folders left empty are removed by the job's cleanup once every queue has
                    // drained; removing them here raced with transfers still writing into them.
                }
                else
                {
                    item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.Missing };
                }
            }
            catch (Exception e)
            {
                Log.Instance.Info(nameof(SimpleOperation) + ": DeleteFile", e);
                item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.Unknown };
            }
            finally
            {
                syncJob.Protocol.Add(item);
                Interlocked.Increment(ref syncJob.Status.ProcessedOperationCounter);
            }
        }

        /// <summary>
        /// Creates a folder; one that already exists is recorded as a Redundant error, and anything
        /// thrown as Unknown.
        /// </summary>
        public static void CreateFolder(SyncJob syncJob, string directory)
        {
            var item = new ProtocolItem { Path = directory, Method = "CreateFolder" };
            try
            {
                if (!ZlpIOHelper.DirectoryExists(directory))
                {
                    ZlpIOHelper.CreateDirectory(directory);
                    item.Item = new Success() { Action = Action.Created, Type = SuccessType.Folder };
                }
                else
                {
                    ZlpIOHelper.CreateDirectory(directory);
                    item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.Redundant };
                }
            }
            catch (Exception e)
            {
                Log.Instance.Info(nameof(SimpleOperation) + ": CreateFolder", e);
                item.Item = new Error() { Action = Action.Skipped, Type = ErrorType.Unknown };
            }
            finally
            {
                syncJob.Protocol.Add(item);
                Interlocked.Increment(ref syncJob.Status.ProcessedOperationCounter);
            }
        }

        /// <summary>
        /// Adds the file to the zip named zipName as an LZ4-compressed entry named after the last
        /// segment of targetName, then saves the zip. Returns false without changing the zip when
        /// an entry of that name exists, so each name is written once.
        /// </summary>
        private static bool ZipFile(FileInfo fileInfo, string zipName, string targetName)
        {
            var file = new ZlpFileInfo(fileInfo.FullName);
            using (var zip = new ZipFile(zipName))
            {
                var parsetTargetName = ZlpPathHelper.GetFileNameFromFilePath(targetName);
                if (zip.Any(entry => entry.FileName == parsetTargetName))
                    return false;

                zip.AddEntry(
                    parsetTargetName,
                    (name, output) =>
                    {
                        // The entry's bytes are produced by this callback when Save runs, so the
                        // source file is read only then; LZ4 blocks are 1 << 20 bytes (1 MiB).
                        using (var lz4Stream = new LZ4Stream(output, CompressionMode.Compress, LZ4StreamFlags.InteractiveRead, 1 << 20))
                        using (var getThisFileStream = file.OpenRead())
                        using (var inputFileBuffer = new BufferedStream(getThisFileStream))
                        using (var inputFileReader = new BinaryReader(inputFileBuffer))
                        {
                            byte[] buffer = new byte[BufferSize];
                            int read;
                            while ((read = inputFileReader.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                lz4Stream.Write(buffer, 0, read);
                            }

                            inputFileReader.Close();
                            inputFileBuffer.Close();
                            getThisFileStream.Close();
                            lz4Stream.Close();
                        }
                    }
                );

                zip.Save();
            }
            return true;
        }

        /// <summary>
        /// Restores the entry GetRightZipEntry picks from the archive into the targetName folder
        /// and passes the entry's time to FileHelper.UpdateFileTime for the new file. Returns false
        /// when no entry qualifies, leaving the target untouched.
        /// </summary>
        private static bool UnZipFile(SyncJob syncJob, FileInfo file, string targetName)
        {
            using (var zip = new ZipFile(file.FullName))
            {
                var entry = GetRightZipEntry(syncJob, zip);

                if (entry == null)
                    return false;

                // targetName is treated as a folder; example: targetName D:\out\a and archive
                // a.zip give D:\out\a\a.zip.
                var fileName = $"{targetName}{Path.DirectorySeparatorChar}{file.Name}";
                ZlpIOHelper.CreateDirectory(targetName);

                using (var lz4Stream = new LZ4Stream(entry.OpenReader(), CompressionMode.Decompress, LZ4StreamFlags.InteractiveRead, 1 << 20))
                using (var outFile = new ZlpFileInfo(fileName).OpenWrite())
                using (var outputFileBuffer = new BufferedStream(outFile))
                using (var outputFileWriter = new BinaryWriter(outputFileBuffer))
                {
                    lz4Stream.CopyTo(outputFileBuffer, BufferSize);
                    outFile.SetLength(outFile.Position);
                    outputFileWriter.Close();
                    outputFileBuffer.Close();
                    outFile.Close();
                    lz4Stream.Close();
                }

                // The entry name is read as a UTC file time, the same form ToFileTimeUtc yields in
                // GetRightZipEntry.
                var dT = DateTime.FromFileTimeUtc(long.Parse(entry.FileName));
                using (var handle = Helper.CreateSafeFileHandle(new ZlpFileInfo(fileName), false))
                    FileHelper.UpdateFileTime(handle, dT);
            }
            return true;
        }

        /// <summary>
        /// Picks the entry to restore: the last one in EntriesSorted whose name, parsed as a UTC
        /// file time, is at or before IgnoreNewerThen. Example: cutoff 200 and entries 100, 150,
        /// 250 give 150. Returns null when none qualifies or when any entry name fails to parse,
        /// since the catch swallows the exception.
        /// </summary>
        private static ZipEntry GetRightZipEntry(SyncJob syncJob, ZipFile zipFile)
        {
            try
            {
                var date = syncJob.IgnoreNewerThen.ToFileTimeUtc();
                ZipEntry best = null;
                foreach (var entry in zipFile.EntriesSorted)
                {
                    if (long.Parse(entry.FileName) <= date)
                        best = entry;
                }
                return best;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
