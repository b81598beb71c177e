/*
 * Carries one synchronisation item: a base and an optional target file or directory with a
 * SyncFileMode. It also holds lists of folder and file paths to add to or delete from a database,
 * and directory pairs to rename.
 */
using System.Collections.Generic;
using System.Diagnostics;
using TalnoRex.Enums;
using ZetaLongPaths;

namespace TalnoRex.Synchronisation
{
    [DebuggerDisplay ( "Mode = {Mode}" )]
    class SyncFileObject
    {
        public SyncFileMode Mode { get; set; }
        public ZlpFileInfo BaseFile;
        public ZlpFileInfo TargetFile;
        public ZlpDirectoryInfo BaseDirectory;
        public ZlpDirectoryInfo TargetDirectory;
        public bool IsNASFolder = false;

        public SyncFileObject(ZlpFileInfo baseFile, SyncFileMode mode)
            : this(baseFile, null, mode)
        {
            // Repeats the assignment made by the chained constructor; TargetFile and
            // TargetDirectory stay null.
            this.BaseDirectory = new ZlpDirectoryInfo(baseFile.OriginalPath);
        }

        public List<string> DeleteFoldersFromDB = new List<string>();
        public List<string> DeleteFilesFromDb = new List<string>();
        public List<string> AddFoldersToDb = new List<string>();
        public List<string> AddFilesToDb = new List<string>();

        public List<KeyValuePair<ZlpDirectoryInfo, ZlpDirectoryInfo>> FoldersToRename = new List<KeyValuePair<ZlpDirectoryInfo, ZlpDirectoryInfo>>();

        public SyncFileObject(ZlpFileInfo baseFile, ZlpFileInfo targetFile, SyncFileMode mode)
        {
            this.BaseFile = baseFile;
            this.TargetFile = targetFile;
            // Built from the file's own OriginalPath, not from its parent folder.
            this.BaseDirectory = new ZlpDirectoryInfo(baseFile.OriginalPath);
            // A null target is allowed and leaves TargetDirectory null.
            if (targetFile != null)
            {
                this.TargetDirectory = new ZlpDirectoryInfo(targetFile.OriginalPath);
            }
            this.Mode = mode;
        }


        /// <summary>
        /// Directory items leave BaseFile and TargetFile null.
        /// </summary>
        public SyncFileObject(ZlpDirectoryInfo baseDirectory, ZlpDirectoryInfo targetDirectory, SyncFileMode mode)
        {
            this.BaseDirectory = baseDirectory;
            this.TargetDirectory = targetDirectory;
            this.Mode = mode;

        }
    }
}
