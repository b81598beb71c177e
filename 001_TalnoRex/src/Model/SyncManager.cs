/*
 * Runs one sync job as a producer-consumer pipeline. Start may swap the source and sink roles,
 * validates the folders, optionally sets up volume snapshots, then launches a directory walk. The
 * walk compares source and sink file lists and feeds three blocking queues: files to check, to
 * transfer and to delete. Check consumers drain their queue first and may push into the transfer
 * queue; only then are the other two queues sealed and drained. SimpleOperation does the per-file
 * work, and unless CopyOnly is set, empty sink directories are pruned afterwards. Stop cancels,
 * seals and empties the queues.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlbeLix.Helper;
using DorvoTia;
using CytaLin;
using TalnoRex.Model.Api;
using TalnoRex.Model.DataTransferObject;
using TalnoRex.Model.DataTransferObject.Protocol;
using TalnoRex.Model.DataTransferObject.Sync;
using TalnoRex.Model.FileSystemOperations;
using ZetaLongPaths;
using ZetaLongPaths.Native;
using FileInfo = TalnoRex.Model.DataTransferObject.FileInfo;
using FileAttributes = ZetaLongPaths.Native.FileAttributes;
using Path = System.IO.Path;
using static System.String;
using Action = TalnoRex.Model.DataTransferObject.Protocol.Action;

namespace TalnoRex.Model
{
    public class SyncManager
    {
        #region Properties
        /// <summary>
        /// Consumer counts are read when the queues start, so changes only take effect if made
        /// before Start; defaults are 3, 1 and 1. A count of zero starts no consumer for that
        /// queue.
        /// </summary>
        public int CheckFileThreads { get; set; }
        public int TransferFileThreads { get; set; }
        public int DeleteFileThreads { get; set; }
        public SyncJob SyncJob { get; }

        #endregion

        #region Fields

        /// <summary>
        /// The walker fills all three queues, and check consumers also add to the transfer queue,
        /// which is why that queue is sealed only after the check stage ends.
        /// </summary>
        private readonly BlockingCollection<FileInfo> _filesToCheck, _filesToTransfer, _filesToDelete;
        private Task _directoryWalkerTask;

        /// <summary>
        /// Add uses the default case-sensitive comparer, so entries differing only in case are both
        /// stored, while matching in CheckIfFileIsToBeIgnored ignores case.
        /// </summary>
        private readonly HashSet<string> _extensionFilter, _fileFilter, _pathFilter;
        /// <summary>
        /// Any file with at least one of these bits is skipped; the mask starts as ReparsePoint.
        /// </summary>
        private FileAttributes _fileAttributeFilter;

        /// <summary>
        /// Null unless shadow copy was requested and the process runs as administrator; passed as
        /// is to every transfer.
        /// </summary>
        private ShadowCopyApi _shadowCopyApi;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Copied from the source in Start; before Start it is the default token, which never
        /// cancels.
        /// </summary>
        private CancellationToken token;

        #endregion

        #region Constructors

        public SyncManager(SyncJob syncJob)
        {
            SyncJob = syncJob;

            _extensionFilter = new HashSet<string>();
            _fileFilter = new HashSet<string>();
            _pathFilter = new HashSet<string>();

            _filesToCheck = new BlockingCollection<FileInfo>();
            _filesToTransfer = new BlockingCollection<FileInfo>();
            _filesToDelete = new BlockingCollection<FileInfo>();

            CheckFileThreads = 3;
            TransferFileThreads = 1;
            DeleteFileThreads = 1;

            // Default skips. TalnoRexFolderId matches FolderIdApi.ReplicaIdFile, so a folder's
            // replica tag is never copied or deleted.
            AddToExtensionFilter(".ObrotiaDiskId");
            AddToFileFilter("desktop.ini");
			AddToFileFilter("thumbs.db");
			AddToFileFilter("hiberfil.sys");
			AddToFileFilter("pagefile.sys");
			AddToFileFilter("TalnoRexFolderId");

            AddToFileFilter("$MFT");
			AddToFileFilter("$MFTMirr");
			AddToFileFilter("$LogFile");
			AddToFileFilter("$Volume");
			AddToFileFilter("$AttrDef");
			AddToFileFilter("$Bitmap");
			AddToFileFilter("$Boot");
			AddToFileFilter("$BadClus");
			AddToFileFilter("$UpCase");

            // Path filters match as substrings of the full name, and the trailing separator makes
            // them hit a folder of that name rather than a file ending with it.
            AddToPathFilter("$Recycle.Bin" + Path.DirectorySeparatorChar);
            AddToPathFilter("System Volume Information" + Path.DirectorySeparatorChar);
            AddToPathFilter("$Extend" + Path.DirectorySeparatorChar);
            _fileAttributeFilter = FileAttributes.ReparsePoint;
        }

        public bool AddToFileAttributeFilter(FileAttributes attribute)
        {
            // Bits only accumulate; there is no removal, and the result is always true.
            _fileAttributeFilter |= attribute;
            return true;
        }

        public bool AddToPathFilter(string path)
        {
            if (IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("parameter null or whitespace");
            }

            return _pathFilter.Add(path);
        }

        public bool AddToFileFilter(string file)
        {
            if (IsNullOrWhiteSpace(file))
            {
                throw new ArgumentException("parameter null or whitespace");
            }

            return _fileFilter.Add(file);
        }

        public bool AddToExtensionFilter(string extension)
        {
            if (IsNullOrWhiteSpace(extension))
            {
                throw new ArgumentException("parameter null or whitespace");
            }


            // Example: tmp is stored as .tmp; the call returns false when that exact text is
            // already present.
            if (!extension.StartsWith("."))
                extension = "." + extension;

            return _extensionFilter.Add(extension);
        }

        /// <summary>
        /// Api.StopJob calls this. After the cancel, Add calls taking the token throw
        /// OperationCanceledException. Sealing all queues and then removing the queued items lets
        /// each consumer loop see an empty completed queue and end.
        /// </summary>
        public bool Stop()
        {
            if (SyncJob?.Status != null)
                SyncJob.Status.State = State.Stoping;

            _cancellationTokenSource?.Cancel();
            SealQueques(true);

            if(_filesToCheck != null)
                while (_filesToCheck.Count > 0)
                    _filesToCheck.TryTake(out _);
            if (_filesToTransfer != null)
                while (_filesToTransfer.Count > 0)
                    _filesToTransfer.TryTake(out _);
            if (_filesToDelete != null)
                while (_filesToDelete.Count > 0)
                    _filesToDelete.TryTake(out _);

            return true;
        }

        public async Task<bool> Start()
        {
            // Must run before any path helper, since every later path comes from the possibly
            // swapped SyncJob fields.
            RevereseSinkSource();

            if (!CheckParameter())
            {
                SyncJob.Status.State = State.Failure;
                return false;
            }
            SyncJob.Status.State = State.Preparing;

            // Without administrator rights the request is ignored and the job runs on live files.
            if (SyncJob.UseShadowCopy && ApplicationHelper.IsAdministrator())
            {
               
                _shadowCopyApi = new ShadowCopyApi();
                SyncJob.Status.State = State.PreparingShadowCopy;
                await _shadowCopyApi.SetupWithShadowCopyBackup(SyncJob.SourceRoot, SyncJob.SinkRoot);
            }

            _cancellationTokenSource = new CancellationTokenSource();
            token = _cancellationTokenSource.Token;

            try
            {
                // The walker is not awaited here but after the queues. It seals the check queue
                // when done, which ends the first stage in StartQueques.
                _directoryWalkerTask = Task.Factory.StartNew(StartDirectoryWalker, token);
            }
            catch (Exception)
            {
            }
            try
            {
                await StartQueques();
                await _directoryWalkerTask;
            }
            catch (Exception)
            {
                // After Stop, workers end by throwing; any other exception, from a worker or the
                // scan, fails the job.
                if (!token.IsCancellationRequested)
                {
                    SyncJob.Status.State = State.Failure;
                    return false;
                }
            }

            // Also reached after a Stop that ended workers with an exception, so a stopped run
            // still prunes empty sink folders and returns true.
            if (!SyncJob.CopyOnly)
                cleanup();

            return true;
        }

        private void cleanup()
        {
            processDirectory(SyncJob.SinkRoot + SyncJob.SinkPath);
        }

        private void processDirectory(string startLocation)
        {
            // Depth-first: a folder is tested for emptiness only after its children were
            // processed, so a folder holding only empty folders is removed too. The return on a
            // System folder ends this level, leaving later siblings unvisited.
            foreach (ZlpDirectoryInfo directory in ZlpIOHelper.GetDirectories(startLocation, "*"))
            {
                FileAttributes attributes = directory.Attributes;
                if (attributes.HasFlag(FileAttributes.System))
                    return;

                processDirectory(directory.OriginalPath);
                if (directory.IsEmpty)
                {
                    ZlpIOHelper.DeleteDirectory(directory.OriginalPath, true);
                }
            }
        }

        public bool OpenArchive()
        {
            return true;
        }

        public bool CloseArchive()
        {
            return true;
        }

        #endregion

        #region Methods

        private void RevereseSinkSource()
        {
            // Restore archives and Upload syncs run in reverse, so the roots and paths of source
            // and sink are exchanged on the shared SyncJob itself; a second Start with the same
            // object swaps them back.
            var synchronize = SyncJob.Type as Synchronize;
            var archive = SyncJob.Type as Archive;
            if (archive?.Option == ArchiveOption.Restore ||
                synchronize?.Option == SynchronizeOption.Upload)
            {
                var tmp = SyncJob.SinkPath;
                var sinkRoot = SyncJob.SinkRoot;
                SyncJob.SinkPath = SyncJob.SourcePath;
                SyncJob.SinkRoot = SyncJob.SourceRoot;
                SyncJob.SourcePath = tmp;
                SyncJob.SourceRoot = sinkRoot;
            }
        }

        private bool CheckParameter()
        {
            if (SyncJob == null)
            {
                throw new ArgumentException("Job cant be null");
            }
            // A missing source fails the job; a missing sink is created, and a failure there is
            // logged and also fails it.
            if (!ZlpIOHelper.DirectoryExists(Helper.GetSourcePath(SyncJob)))
            {
                return false;
            }
            try
            {
                if (!ZlpIOHelper.DirectoryExists(Helper.GetSinkPath(SyncJob)))
                    ZlpIOHelper.CreateDirectory(Helper.GetSinkPath(SyncJob));
            }
            catch (Exception ex)
            {
                Log.Instance.Info("SyncManager: CheckParameter - ", ex);
                return false;
            }
            return true;
        }

        #region Processor

        private void StartDirectoryWalker()
        {
            var currentDirectory = new ZlpDirectoryInfo(Helper.GetSourcePath(SyncJob));
            // Sealed even when the walk throws, or the check stage would wait forever.
            try
            {
                ClasifyAllFilesAtOnce(currentDirectory);
            }
            finally
            {
                SealQueques();
            }
            SyncJob.Status.State = State.Sync;
        }

        /// <summary>
        /// By default only the check queue is sealed, ending the walker's side; sealAll also seals
        /// transfer and delete. Exceptions from sealing are ignored.
        /// </summary>
        private void SealQueques(bool sealAll = false)
        {
            try
            {
                _filesToCheck.CompleteAdding();
                if (!sealAll)
                    return;
                _filesToTransfer.CompleteAdding();
                _filesToDelete.CompleteAdding();
            }
            catch (Exception)
            {

            }
        }

        private async Task<bool> StartQueques()
        {
            // Stage one: check consumers run until the walker has sealed the check queue and it is
            // empty.
            await Task.WhenAll(SetupQueque(_filesToCheck, CheckFile, CheckFileThreads, token));
            // Sealing here is safe because the walker finished before the check queue was sealed
            // and check consumers no longer add; sealing earlier would make their transfer adds
            // throw.
            SealQueques(true);
            var tasks = new List<Task>();
            tasks.AddRange(SetupQueque(_filesToTransfer, TransferFile, TransferFileThreads, token));
            tasks.AddRange(SetupQueque(_filesToDelete, DeleteFile, DeleteFileThreads, token));
            await Task.WhenAll(tasks);
            // Set whenever both stages finish without throwing, including after a Stop that
            // empties the queues early.
            SyncJob.Status.State = State.Success;
            return true;
        }

        private static IEnumerable<Task> SetupQueque<T>(BlockingCollection<T> collection, Action<T> action, int count, CancellationToken token)
        {
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < count; i++)
            {
                // The token only keeps a task from starting, which makes the awaited WhenAll
                // throw; a running consumer leaves the loop once the collection is sealed and
                // empty.
                var t = Task.Factory.StartNew(() =>
                {
                    foreach (var item in collection.GetConsumingEnumerable())
                        action.Invoke(item);
                }, token);
                tasks.Add(t);
            }
            return tasks;
        }

        #region add to queque

        private bool CheckIfFileIsToBeIgnored(FileInfo file)
        {
            if (file == null)
                return true;
            var information = new Information
            {
                Action = Action.Skipped
            };
            var protocolItem = new ProtocolItem
            {
                Path = file.FullName,
                Item = information,
                Method = "IgnoreFilter"
            };

            // The first matching filter wins, in the order extension, name, path, attributes, and
            // decides the recorded InformationType. Each skipped file adds one Skipped entry to
            // the protocol. Example: a file named Thumbs.DB matches the name filter thumbs.db.
            if (_extensionFilter.Any(tmp => string.Equals(file.Extension, tmp, StringComparison.InvariantCultureIgnoreCase)))
                information.Type = InformationType.ExtensionFilter;
            else if (_fileFilter.Any(tmp => string.Equals(file.Name, tmp, StringComparison.InvariantCultureIgnoreCase)))
                information.Type = InformationType.FileFilter;
            else if (_pathFilter.Any(tmp => file.FullName.ToLowerInvariant().Contains(tmp.ToLowerInvariant())))
                information.Type = InformationType.PathFilter;
            else if ((file.Attributes & _fileAttributeFilter) != 0)
                information.Type = InformationType.FileAttributeFilter;
            else
                protocolItem = null;

            if (protocolItem != null)
                SyncJob.Protocol.Add(protocolItem);

            return protocolItem != null;
        }

        private void AddToFilesToCheck(FileInfo file)
        {

            if (CheckIfFileIsToBeIgnored(file))
                return;
            // The counter is raised before the add, so it stays raised when a cancelled or sealed
            // queue makes the add throw and the item is dropped silently.
            SyncJob.Status.TotalOperations++;
            try
            {
                _filesToCheck.Add(file, token);
            }
            catch (Exception)
            {
            }

        }

        private void AddToFilesToTransfer(FileInfo file)
        {
            if (CheckIfFileIsToBeIgnored(file))
                return;
            SyncJob.Status.TotalOperations++;
            try
            {
                _filesToTransfer.Add(file, token);
            }
            catch (Exception)
            {
            }

        }

        private void AddToFilesToDelete(FileInfo file)
        {
            if (CheckIfFileIsToBeIgnored(file))
                return;
            SyncJob.Status.TotalOperations++;
            try
            {
                _filesToDelete.Add(file, token);
            }
            catch (Exception)
            {
            }

        }

        #endregion

        #region files directories collecter

        private Dictionary<string, FileInfo> GetAllFiles(string fullPath, string subPath)
        {
            var drive = ZlpPathHelper.GetPathRoot(fullPath);
            var mft = new NorlaVex.NtfsScanner();
            var allFiles = new Dictionary<string, FileInfo>();
            // Keys are paths relative to fullPath, so the source and sink lists line up. Example:
            // fullPath C:\src\ and file C:\src\a\b.txt give key a\b.txt. Keys compare
            // case-sensitively.
            foreach (var item in ZlpIOHelper.GetFiles(fullPath, "*.*", SearchOption.AllDirectories))
                allFiles.Add(item.FullName.Substring(fullPath.Length), new FileInfo { ZlpFileInfo = item });
            return allFiles;
        }

        private void ClasifyAllFilesAtOnce(ZlpDirectoryInfo currentDirectory)
        {
            // This is the counterpart of the source folder on the sink side, used as the root of
            // the sink listing.
            var sinkDirectory = Helper.GetMirroingPath(currentDirectory, SyncJob);

            if (token.IsCancellationRequested)
                return;

            var sourceFiles = GetAllFiles(currentDirectory.FullName, SyncJob.SourcePath);

            if (token.IsCancellationRequested)
                return;

            var sinkFiles = GetAllFiles(sinkDirectory, SyncJob.SinkPath);

            if (token.IsCancellationRequested)
                return;

            var archive = SyncJob.Type as Archive;

            foreach (var key in sourceFiles.Keys)
            {
                FileInfo file;
                sourceFiles.TryGetValue(key, out file);
                // Files new to the sink go straight to transfer without a check; archive jobs
                // always check, and so do files present on both sides.
                if (archive == null && !sinkFiles.ContainsKey(key))
                {
                    AddToFilesToTransfer(file);
                    continue;
                }
                AddToFilesToCheck(file);
            }
            if (token.IsCancellationRequested)
                return;
            foreach (var key in sinkFiles.Keys)
            {
                FileInfo file;
                sinkFiles.TryGetValue(key, out file);

                // Only Synchronize jobs act on files that exist only on the sink; other job types
                // leave them alone.
                if (!sourceFiles.ContainsKey(key))
                {
                    var synchronize = SyncJob.Type as Synchronize;
                    if (synchronize != null)
                        DistincDeleteOrTransfer(file, synchronize);
                }
            }
        }

        #endregion

        private void DistincDeleteOrTransfer(FileInfo file, Synchronize synchronize)
        {
            // Two-way options copy the sink-only file across instead of deleting it, with
            // GetMirroingPath mapping sink paths back to the source side. One-way options delete
            // it unless CopyOnly is set.
            if (synchronize.Option == SynchronizeOption.DownloadAndUpload || synchronize.Option == SynchronizeOption.UploadAndDownload)
            {
                AddToFilesToTransfer(file);
                return;
            }
            if (!SyncJob.CopyOnly) AddToFilesToDelete(file);
        }

        private void CheckFile(FileInfo source)
        {
            var add = SimpleOperation.CheckFile(SyncJob, source);
            if (add == null)
                return;
            // Results from the check bypass the ignore filters and the TotalOperations counter; a
            // null result adds nothing.
            _filesToTransfer.Add(add, token);
        }

        private void TransferFile(FileInfo source)
        {
            // _shadowCopyApi may be null here when no snapshot was set up.
            SimpleOperation.TransferFile(SyncJob, source, _shadowCopyApi);
        }

        private void DeleteFile(FileInfo file)
        {
            SimpleOperation.DeleteFile(SyncJob, file);
        }
        #endregion

        #endregion
    }
}
