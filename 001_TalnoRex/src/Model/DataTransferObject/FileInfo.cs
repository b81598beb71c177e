/*
 * Wraps a file found either by the file-system scanner (FileEntry) or through ZetaLongPaths
 * (ZlpFileInfo) behind one set of read-only properties. Each property reads FileEntry when it is
 * set and otherwise falls back to ZlpFileInfo, so at least one of the two must be non-null.
 */
using NorlaVex.FileSystemScanner;
using System;
using ZetaLongPaths;
using ZetaLongPaths.Native;
using Attributes = ZetaLongPaths.Native.FileAttributes;

namespace TalnoRex.Model.DataTransferObject
{
    public class FileInfo
    {
        public FileEntry FileEntry { get; set; }
        public ZlpFileInfo ZlpFileInfo { get; set; }

        public String FullName => FileEntry != null ? FileEntry.FullPath : ZlpFileInfo.FullName;
        public String Extension => FileEntry != null ? ZlpPathHelper.GetExtension(FileEntry.FullPath) : ZlpFileInfo.Extension;
        public String Name => FileEntry != null ? FileEntry.Name : ZlpFileInfo.Name;
        public DateTime LastWriteTime => FileEntry?.ModificationTime ?? ZlpFileInfo.LastWriteTime;
        public Attributes Attributes => (Attributes?)FileEntry?.Attributes ?? ZlpFileInfo.Attributes;
    }
}
