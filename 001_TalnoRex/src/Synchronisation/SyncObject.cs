using System.IO;
using System.Threading;
using TalnoRex.Enums;
using TalnoRex.Helpers;
using ZetaLongPaths;

namespace TalnoRex
{
    /// <summary>
    /// Settings and scan counter of one legacy two-folder job, as SyncEngine reads them.
    /// </summary>
    public class SyncObject
    {
        private string _databaseName;

        public string BaseFolder { get; set; }
        public string TargetFolder { get; set; }
        public SyncDirection Direction { get; set; }
        public CancellationToken CancelToken { get; set; }
        public bool IgnoreErrors { get; set; }
        public bool BaseFolderIsNAS { get; set; }
        public bool TargetFolderIsNAS { get; set; }
        public long ScannedFiles { get; set; }
        public bool IgnoreReparsePoints { get; set; }
        public bool DeleteToRecycleBin { get; set; }
        public bool IgnoreHiddenFiles { get; set; }
        public bool IgnoreSystemFiles { get; set; }

        /// <summary>
        /// Folder of the job's files; it must end with a separator.
        /// </summary>
        public string ConfigurationPath { get; set; }

        /// <summary>
        /// File name of the SyncDB; by default the job id of the folder pair plus ".db".
        /// </summary>
        public string DatabaseName
        {
            get => _databaseName ?? GetJobId(BaseFolder, TargetFolder) + ".db";
            set => _databaseName = value;
        }

        /// <summary>
        /// The id of the legacy job of a folder pair: the hash of both paths.
        /// </summary>
        public static string GetJobId(string left, string right)
        {
            return HashHelper.GetBlake2Hash(left + "|" + right);
        }

        /// <summary>
        /// Drops the legacy job of the folder pair: its settings (id.json) and its SyncDB (id.db)
        /// in the given folder.
        /// </summary>
        public static void DeprecateSyncJob(string jsonLocation, string left, string right)
        {
            var id = GetJobId(left, right);
            foreach (var file in new[] { id + ".json", id + ".db" })
            {
                var path = Path.Combine(jsonLocation, file);
                if (ZlpIOHelper.FileExists(path))
                    ZlpIOHelper.DeleteFile(path);
            }
        }
    }
}
