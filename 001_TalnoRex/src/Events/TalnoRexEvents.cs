/*
 * Immutable payload objects for reporting a sync run: the phase of a base/target pair, a running
 * scan count, per-file and per-directory progress, and file or directory errors. Each class only
 * copies its constructor arguments into get-only properties, so an instance can't change after it
 * is raised. No constructor checks its arguments, so null file or directory infos pass straight
 * through to handlers.
 */
using System;
using TalnoRex.Enums;
using ZetaLongPaths;

namespace TalnoRex.Events
{
    /// <summary>
    /// Phase of a run for a base/target pair.
    /// </summary>
    public class TalnoRexStatusEvent
    {
        public TalnoRexStatusEvent(ZlpFileInfo baseFile, ZlpFileInfo targetFile, SyncStatus status)
        {
            BaseFile = baseFile;
            TargetFile = targetFile;
            Status = status;
        }

        public ZlpFileInfo BaseFile { get; }
        public ZlpFileInfo TargetFile { get; }
        public SyncStatus Status { get; }
    }

    /// <summary>
    /// Number of entries scanned so far.
    /// </summary>
    public class TalnoRexScanOperationEvent
    {
        /// <summary>
        /// ScannedFiles is a long, so very large trees still fit.
        /// </summary>
        public TalnoRexScanOperationEvent(SyncStatus status, long scannedFiles)
        {
            Status = status;
            ScannedFiles = scannedFiles;
        }

        public SyncStatus Status { get; }
        public long ScannedFiles { get; }
    }

    /// <summary>
    /// Reports one file step; Total, Counter and Progress are stored exactly as given, with no
    /// check that Counter stays within Total or that Progress matches their ratio.
    /// </summary>
    public class TalnoRexFileOperationEvent
    {
        public TalnoRexFileOperationEvent(ZlpFileInfo baseFile, ZlpFileInfo targetFile, FileOrDirectoryStatus status, int total, int counter, double progress)
        {
            BaseFile = baseFile;
            TargetFile = targetFile;
            Status = status;
            Total = total;
            Counter = counter;
            Progress = progress;
        }

        public ZlpFileInfo BaseFile { get; }
        public ZlpFileInfo TargetFile { get; }
        public FileOrDirectoryStatus Status { get; }
        public int Total { get; }
        public int Counter { get; }
        public double Progress { get; }
    }

    public class TalnoRexFileErrorEvent
    {
        /// <summary>
        /// Exception defaults to null, so a handler must cope with an error that has only an
        /// ErrorTypes value and no exception.
        /// </summary>
        public TalnoRexFileErrorEvent(ZlpFileInfo baseFile, ZlpFileInfo targetFile, ErrorTypes error, Exception exception = null)
        {
            BaseFile = baseFile;
            TargetFile = targetFile;
            Error = error;
            Exception = exception;
        }

        public ZlpFileInfo BaseFile { get; }
        public ZlpFileInfo TargetFile { get; }
        public ErrorTypes Error { get; }
        public Exception Exception { get; }
    }

    public class TalnoRexDirectoryOperationEvent
    {
        /// <summary>
        /// Progress defaults to 0 when a caller omits it, so 0 can mean either no progress yet or
        /// none supplied.
        /// </summary>
        public TalnoRexDirectoryOperationEvent(ZlpDirectoryInfo baseDirectory, ZlpDirectoryInfo targetDirectory, FileOrDirectoryStatus status, double progress = 0)
        {
            BaseDirectory = baseDirectory;
            TargetDirectory = targetDirectory;
            Status = status;
            Progress = progress;
        }

        public ZlpDirectoryInfo BaseDirectory { get; }
        public ZlpDirectoryInfo TargetDirectory { get; }
        public FileOrDirectoryStatus Status { get; }
        public double Progress { get; }
    }

    public class TalnoRexDirectoryErrorEvent
    {
        /// <summary>
        /// Unlike the file error, this one has no exception argument, only the ErrorTypes value.
        /// </summary>
        public TalnoRexDirectoryErrorEvent(ZlpDirectoryInfo baseDirectory, ZlpDirectoryInfo targetDirectory, ErrorTypes error)
        {
            BaseDirectory = baseDirectory;
            TargetDirectory = targetDirectory;
            Error = error;
        }

        public ZlpDirectoryInfo BaseDirectory { get; }
        public ZlpDirectoryInfo TargetDirectory { get; }
        public ErrorTypes Error { get; }
    }
}
