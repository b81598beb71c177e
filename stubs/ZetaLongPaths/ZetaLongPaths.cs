// Stand-in for the ZetaLongPaths library (long-path file system API for .NET), which is not served
// here. Only the members this product calls, over System.IO: the \\?\ prefix is dropped and, off
// Windows, '\' separators become the platform's separator.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using ZetaLongPaths.Native;
using FileAccess = ZetaLongPaths.Native.FileAccess;
using FileAttributes = ZetaLongPaths.Native.FileAttributes;
using FileShare = ZetaLongPaths.Native.FileShare;

namespace ZetaLongPaths
{
    public static class ZlpPathHelper
    {
        internal static string Plain(string path)
        {
            if (path == null) return null;
            if (path.StartsWith(@"\\?\UNC\")) path = @"\\" + path.Substring(8);
            else if (path.StartsWith(@"\\?\")) path = path.Substring(4);
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static string GetParentPath(string path) => Path.GetDirectoryName(Plain(path).TrimEnd(Path.DirectorySeparatorChar));
        public static string GetDirectoryPathNameFromFilePath(string path) => Path.GetDirectoryName(Plain(path));
        public static string GetPathRoot(string path) => Path.GetPathRoot(Plain(path));
        public static string GetFileNameFromFilePath(string path) => Path.GetFileName(Plain(path));
        public static string GetExtension(string path) => Path.GetExtension(Plain(path));
    }

    public static class ZlpIOHelper
    {
        public static bool DirectoryExists(string path) => Directory.Exists(ZlpPathHelper.Plain(path));
        public static bool FileExists(string path) => File.Exists(ZlpPathHelper.Plain(path));
        public static void CreateDirectory(string path) => Directory.CreateDirectory(ZlpPathHelper.Plain(path));
        public static void DeleteDirectory(string path, bool recursive) => Directory.Delete(ZlpPathHelper.Plain(path), recursive);
        public static void DeleteFile(string path) => File.Delete(ZlpPathHelper.Plain(path));

        public static ZlpFileInfo[] GetFiles(string path, string pattern, SearchOption option = SearchOption.TopDirectoryOnly) =>
            Directory.GetFiles(ZlpPathHelper.Plain(path), pattern, option).Select(f => new ZlpFileInfo(f)).ToArray();

        public static ZlpDirectoryInfo[] GetDirectories(string path, string pattern) =>
            Directory.GetDirectories(ZlpPathHelper.Plain(path), pattern).Select(d => new ZlpDirectoryInfo(d)).ToArray();

        public static void CopyFile(string source, string target, bool overwrite) =>
            File.Copy(ZlpPathHelper.Plain(source), ZlpPathHelper.Plain(target), overwrite);

        /// <summary>
        /// Copies content and the three file times.
        /// </summary>
        public static void CopyFileExact(string source, string target, bool overwrite)
        {
            CopyFile(source, target, overwrite);
            var from = new System.IO.FileInfo(ZlpPathHelper.Plain(source));
            var to = new System.IO.FileInfo(ZlpPathHelper.Plain(target));
            to.CreationTime = from.CreationTime;
            to.LastAccessTime = from.LastAccessTime;
            to.LastWriteTime = from.LastWriteTime;
        }

        public static void MoveFile(string source, string target, bool overwrite)
        {
            if (overwrite && FileExists(target)) DeleteFile(target);
            File.Move(ZlpPathHelper.Plain(source), ZlpPathHelper.Plain(target));
        }

        /// <summary>
        /// This stub always throws, where the library's method sends the file or folder to the
        /// Windows recycle bin.
        /// </summary>
        public static void MoveFileToRecycleBin(string path) => throw new PlatformNotSupportedException("No recycle bin: " + path);
        public static void MoveDirectoryToRecycleBin(string path) => throw new PlatformNotSupportedException("No recycle bin: " + path);

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags, int mode);

        public static SafeFileHandle CreateFileHandle(string path, CreationDisposition disposition, FileAccess access, FileShare share)
        {
            // On Mono a handle taken out of a FileStream keeps its sharing lock after it is closed,
            // so there the file is opened with open(2); Mono's handle is the descriptor. Mono does
            // not close such a descriptor when the handle is disposed: it stays open until exit.
            if (Type.GetType("Mono.Runtime") != null && Path.DirectorySeparatorChar == '/')
            {
                // On this branch the share argument is ignored and open(2) is given no sharing
                // restriction, unlike the library, which passes share on to the Win32 CreateFile
                // call.
                var flags = ((access & FileAccess.GenericWrite) == 0 ? 0 : (access & FileAccess.GenericRead) == 0 ? 1 : 2)
                            | new[] { 0, 0xC0, 0x240, 0, 0x40, 0x200 }[(int)disposition];
                var fd = open(ZlpPathHelper.Plain(path), flags, Convert.ToInt32("666", 8));
                if (fd < 0) throw new Win32Exception(Marshal.GetLastWin32Error());
                return new SafeFileHandle((IntPtr)fd, true);
            }

            var ioAccess = (access & FileAccess.GenericWrite) == 0 ? System.IO.FileAccess.Read
                : (access & FileAccess.GenericRead) == 0 ? System.IO.FileAccess.Write : System.IO.FileAccess.ReadWrite;
            var stream = new FileStream(ZlpPathHelper.Plain(path), (FileMode)disposition, ioAccess, (System.IO.FileShare)share);
            // The handle outlives the stream it came from; it is closed by whoever wraps it.
            GC.SuppressFinalize(stream);
            return stream.SafeFileHandle;
        }
    }

    public class ZlpFileOrDirectoryInfo
    {
        private readonly string _path;
        public ZlpFileOrDirectoryInfo(string path) { _path = ZlpPathHelper.Plain(path); }
        public bool SafeExists() => File.Exists(_path) || Directory.Exists(_path);
    }

    public class ZlpFileInfo
    {
        private readonly System.IO.FileInfo _info;

        public ZlpFileInfo(string path)
        {
            OriginalPath = path;
            _info = new System.IO.FileInfo(ZlpPathHelper.Plain(path));
        }

        public ZlpFileInfo(ZlpFileInfo file) : this(file.FullName) { }

        public string OriginalPath { get; }
        public string FullName => _info.FullName;
        public string Name => _info.Name;
        public string Extension => _info.Extension;
        public bool Exists { get { _info.Refresh(); return _info.Exists; } }
        public long Length { get { _info.Refresh(); return _info.Length; } }
        public ZlpDirectoryInfo Directory => new ZlpDirectoryInfo(_info.DirectoryName);
        public DateTime CreationTime { get { _info.Refresh(); return _info.CreationTime; } set => _info.CreationTime = value; }
        public DateTime LastAccessTime { get { _info.Refresh(); return _info.LastAccessTime; } set => _info.LastAccessTime = value; }
        public DateTime LastWriteTime { get { _info.Refresh(); return _info.LastWriteTime; } set => _info.LastWriteTime = value; }
        public FileAttributes Attributes { get { _info.Refresh(); return (FileAttributes)_info.Attributes; } set => _info.Attributes = (System.IO.FileAttributes)value; }
        public bool IsReadOnly { get { _info.Refresh(); return _info.IsReadOnly; } set => _info.IsReadOnly = value; }

        public FileStream OpenRead() => _info.OpenRead();
        public FileStream OpenWrite() => _info.OpenWrite();
        public SafeFileHandle CreateHandle(CreationDisposition disposition, FileAccess access, FileShare share) =>
            ZlpIOHelper.CreateFileHandle(FullName, disposition, access, share);
        public ZlpFileInfo GetFullPath() => this;
        public override string ToString() => FullName;
    }

    public class ZlpDirectoryInfo
    {
        private readonly DirectoryInfo _info;

        public ZlpDirectoryInfo(string path)
        {
            OriginalPath = path;
            _info = new DirectoryInfo(ZlpPathHelper.Plain(path));
        }

        public ZlpDirectoryInfo(ZlpDirectoryInfo directory) : this(directory.FullName) { }

        public string OriginalPath { get; }
        public string FullName => _info.FullName;
        public string Name => _info.Name;
        public bool Exists { get { _info.Refresh(); return _info.Exists; } }
        public bool IsEmpty => !_info.EnumerateFileSystemInfos().Any();
        public ZlpDirectoryInfo Parent => _info.Parent == null ? null : new ZlpDirectoryInfo(_info.Parent.FullName);
        public DateTime CreationTime { get { _info.Refresh(); return _info.CreationTime; } set => _info.CreationTime = value; }
        public DateTime LastAccessTime { get { _info.Refresh(); return _info.LastAccessTime; } set => _info.LastAccessTime = value; }
        public DateTime LastWriteTime { get { _info.Refresh(); return _info.LastWriteTime; } set => _info.LastWriteTime = value; }
        public FileAttributes Attributes { get { _info.Refresh(); return (FileAttributes)_info.Attributes; } set => _info.Attributes = (System.IO.FileAttributes)value; }

        // A folder that does not exist lists nothing, as with the Win32 find functions.
        public ZlpFileInfo[] GetFiles() => Exists ? _info.GetFiles().Select(f => new ZlpFileInfo(f.FullName)).ToArray() : new ZlpFileInfo[0];
        public ZlpDirectoryInfo[] GetDirectories() => Exists ? _info.GetDirectories().Select(d => new ZlpDirectoryInfo(d.FullName)).ToArray() : new ZlpDirectoryInfo[0];
        public void Create() => _info.Create();
        public void Delete(bool recursive) => _info.Delete(recursive);

        public void MoveTo(ZlpDirectoryInfo target, bool overwriteExisting)
        {
            if (overwriteExisting && target.Exists) target.Delete(true);
            _info.MoveTo(target.FullName);
        }

        public ZlpDirectoryInfo GetFullPath() => this;
        public override string ToString() => FullName;
    }
}

namespace ZetaLongPaths.Native
{
    [Flags]
    public enum FileAttributes
    {
        Hidden = 0x2, System = 0x4, Directory = 0x10, Normal = 0x80, ReparsePoint = 0x400
    }

    [Flags]
    public enum FileAccess : uint
    {
        GenericRead = 0x80000000, GenericWrite = 0x40000000
    }

    [Flags]
    public enum FileShare : uint
    {
        None = 0, Read = 1, Write = 2
    }

    /// <summary>
    /// Same numbers as System.IO.FileMode for these five.
    /// </summary>
    public enum CreationDisposition : uint
    {
        New = 1, CreateAlways = 2, OpenExisting = 3, OpenAlways = 4, TruncateExisting = 5
    }
}
