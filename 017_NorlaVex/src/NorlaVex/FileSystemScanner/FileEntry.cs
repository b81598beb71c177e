using System;
using System.IO;

namespace NorlaVex.FileSystemScanner
{
    /// <summary>
    /// One file or folder found by a scanner. Path ends with a separator, so FullPath is Path plus
    /// Name.
    /// </summary>
    public class FileEntry
    {
        public ulong Id { get; set; }
        public ulong ParentId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string FullPath => Path + Name;
        public long RealSize { get; set; }
        public long AllocatedSize { get; set; }
        public FileAttributes Attributes { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime ModificationTime { get; set; }
        public ulong Usn { get; set; }
        public ulong Quota { get; set; }
        /// <summary>
        /// The MFT record flags: 1 file in use, 3 folder in use, 0 deleted file.
        /// </summary>
        public int FileType { get; set; }
    }

    /// <summary>
    /// Type and length of one attribute of an MFT record.
    /// </summary>
    public struct AttributeTypeAndLength
    {
        public int AttributeType;
        public int Length;
    }
}
