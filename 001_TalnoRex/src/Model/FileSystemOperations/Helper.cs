/*
 * Path helpers for a sync job. They build the job's source and sink roots with a trailing
 * separator, map a file or folder path on one side to its counterpart on the other, clear
 * attributes under a folder, and open native file handles. Archive jobs get a per-version path
 * built from the file's last-write time.
 */
using System;
using System.Globalization;
using System.Text;
using TalnoRex.Model.DataTransferObject;
using TalnoRex.Model.DataTransferObject.Sync;
using Microsoft.Win32.SafeHandles;
using ZetaLongPaths;
using ZetaLongPaths.Native;
using FileInfo = TalnoRex.Model.DataTransferObject.FileInfo;
using Path = System.IO.Path;

namespace TalnoRex.Model.FileSystemOperations
{
    public static class Helper
    {
        public static string GetSourcePath(SyncJob job)
        {
            return AtSeperatorToEnd(job.SourceRoot + job.SourcePath);
        }

        public static string GetSinkPath(SyncJob job)
        {
            return AtSeperatorToEnd(job.SinkRoot + job.SinkPath);
        }

        private static string AtSeperatorToEnd(string path)
        {
            // Example: D:\data becomes D:\data\ while D:\data\ is returned unchanged.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture)))
                return path + Path.DirectorySeparatorChar;

            return path;

        }

        public static string GetMirroingPath(FileInfo file, SyncJob job)
        {
            // Tries source-to-sink first, then sink-to-source, so the same call serves files on
            // either side; if neither prefix is found it throws an Exception with an empty
            // message.
            var mirroringPath = GetPath(job, file.FullName, GetSourcePart(job), job.SinkRoot, job.SinkPath, file) ??
                   GetPath(job, file.FullName, GetSinkPart(job), job.SourceRoot, job.SourcePath, file);
            if (mirroringPath == null)
                throw new Exception("");
            return mirroringPath;
        }

        private static string GetSourcePart(SyncJob job)
        {
            // A blank SourcePath adds a separator after the root; otherwise SourceRoot and
            // SourcePath are joined with nothing between them.
            var tmp = String.IsNullOrWhiteSpace(job.SourcePath)
                ? Path.DirectorySeparatorChar.ToString() ?? ""
                : "";
            return new StringBuilder(job.SourceRoot + tmp + job.SourcePath).ToString();
        }

        private static string GetSinkPart(SyncJob job)
        {
            var tmp = String.IsNullOrWhiteSpace(job.SinkPath)
                ? Path.DirectorySeparatorChar.ToString() ?? ""
                : "";
            return new StringBuilder(job.SinkRoot + tmp + job.SinkPath).ToString();
        }

        public static string GetMirroingPath(ZlpDirectoryInfo directory, SyncJob job)
        {
            return GetPath(job, directory.FullName, GetSourcePart(job), job.SinkRoot, job.SinkPath) ??
                   GetPath(job, directory.FullName, GetSinkPart(job), job.SourceRoot, job.SourcePath);
        }

        private static string GetPath(SyncJob job, string fullname, string bla, string root, string path, FileInfo file = null)
        {
            var sb = new StringBuilder("");
            // Finds the first case-insensitive occurrence of the prefix anywhere in fullname, not
            // only at its start. Example: fullname C:\src\a\b.txt, prefix C:\src, root D: and path
            // \dst give D:\dst\a\b.txt.
            var i = fullname.IndexOf(bla, StringComparison.InvariantCultureIgnoreCase);
            if (i < 0) return null;
            sb.Append(root);

            sb.Append(path);
            sb.Append(fullname.Substring(i + bla.Length));

            var archive = job.Type as Archive;
            if (archive == null || file == null)
                return sb.ToString();
            // Restore drops the last segment of the mapped path. Other archive options append a
            // separator and the last-write time as a UTC file time, so each version of b.txt
            // becomes a file named by that number inside a folder named b.txt.
            if (archive.Option == ArchiveOption.Restore)
                return ZlpPathHelper.GetParentPath(sb.ToString());

            sb.Append(Path.DirectorySeparatorChar);
            sb.Append(file.LastWriteTime.ToFileTimeUtc());

            return sb.ToString();
        }

        public static void SetAttributesNormal(ZlpDirectoryInfo directory)
        {
            // Children are handled before their parent directory, and the directory passed in
            // keeps its own attributes.
            foreach (ZlpDirectoryInfo subdirectory in directory.GetDirectories())
            {
                SetAttributesNormal(subdirectory);
                subdirectory.Attributes = FileAttributes.Normal;
            }

            foreach (ZlpFileInfo file in directory.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
            }
        }

        public static SafeFileHandle CreateSafeFileHandle(ZlpFileInfo file, bool read)
        {
            try
            {
                // Read opens GenericRead and lets others read; otherwise the handle is read-write
                // with no sharing. OpenExisting fails on a missing file, and only a Win32Exception
                // becomes null.
                return file.CreateHandle(CreationDisposition.OpenExisting,
                                         read ? ZetaLongPaths.Native.FileAccess.GenericRead : ZetaLongPaths.Native.FileAccess.GenericRead | ZetaLongPaths.Native.FileAccess.GenericWrite
                      , read ? ZetaLongPaths.Native.FileShare.Read : ZetaLongPaths.Native.FileShare.None);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return null;
            }
        }
    }
}
