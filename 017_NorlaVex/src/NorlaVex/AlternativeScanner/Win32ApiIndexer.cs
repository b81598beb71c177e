/*
 * Lists the files and folders of NTFS drives by walking directories with the Win32 FindFirstFileEx
 * and FindNextFile calls. ScanAll picks the drives and passes each letter to ScanEnumerable, which
 * turns it into a root path for the recursive iterator FindAllFilesInInternal. That iterator
 * yields a folder's contents before the folder's own entry and sets the parent id on direct
 * children. Ids come from one counter on the instance, so they keep rising across every scan it
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NorlaVex.FileSystemScanner;
using NorlaVex.Interface;

namespace NorlaVex.AlternativeScanner
{
    public class Win32ApiIndexer : IDriveScanner
    {
        /// <summary>
        /// Holds the last id handed out and is never reset, so a second scan on the same object
        /// continues the numbering.
        /// </summary>
        private int _id;
        /// <summary>
        /// These values go straight to the native call, so the member order must keep them at 0 and
        /// 1.
        /// </summary>
        private enum FindexInfoLevels
        {
            FindExInfoStandard,
            FindExInfoBasic
        }
        private enum FindexSearchOps
        {
            FindExSearchNameMatch,
            FindExSearchLimitToDirectories,
            FindExSearchLimitToDevices
        }

        public const int FindFirstExCaseSensitive = 0x1;
        public const int FindFirstExLargeFetch = 0x2;
        /// <summary>
        /// The fields mirror the native find-data struct in order and size, and marshaling breaks
        /// if any of them is reordered or resized.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct Win32FindData
        {
            public readonly uint dwFileAttributes;
            private readonly System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            private readonly System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            private readonly System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public readonly uint nFileSizeHigh;
            public readonly uint nFileSizeLow;
            private readonly uint dwReserved0;
            private readonly uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public readonly string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            private readonly string cAlternateFileName;
        }
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr FindFirstFileEx(string lpFileName, FindexInfoLevels fInfoLevelId, out Win32FindData lpFindFileData, FindexSearchOps fSearchOp, IntPtr lpSearchFilter, int dwAdditionalFlags);

        [DllImport("kernel32.dll")]
        static extern bool FindClose(IntPtr hFindFile);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern bool FindNextFile(IntPtr hFindFile, out Win32FindData lpFindFileData);

        public IEnumerable<FileEntry> ScanEnumerable(string directory)
        {
            // A drive letter such as "C" becomes the root "C:\", and the search below extends it
            // to "C:\*".
            directory = directory + @":\";
            return FindAllFilesInInternal(directory);
        }
        public IEnumerable<FileEntry> FindAllFilesInInternal(string directory)
        {
            // The standard level with no flags is the fallback; the basic level skips the short
            // name, and large fetch asks for bigger batches per call.
            var findexInfoLevels = FindexInfoLevels.FindExInfoStandard;
            var findexAdditionalFlags = 0;
            if ((Environment.OSVersion.Version.Major >= 6 && Environment.OSVersion.Version.Minor >= 1) || Environment.OSVersion.Version.Major >= 7)
            {
                // this is available from Windows 7
                findexInfoLevels = FindexInfoLevels.FindExInfoBasic;
                findexAdditionalFlags = FindFirstExLargeFetch;
            }
            Win32FindData findData;
            var findHandle = FindFirstFileEx(directory + "*",
                findexInfoLevels,
                out findData, FindexSearchOps.FindExSearchNameMatch, IntPtr.Zero, findexAdditionalFlags);
            var error = Marshal.GetLastWin32Error();
            // A handle of -1 means the search failed, and then nothing is yielded; the
            // pointer-width test picks the right conversion for 32-bit or 64-bit processes.
            if (IntPtr.Size == 4 && findHandle.ToInt32() != -1 || IntPtr.Size == 8 && findHandle.ToInt64() != -1)
            {
                do
                {
                    // Bit 16 is the directory attribute; an entry without it is emitted as a file
                    // with FileType 1.
                    var isNotDirectory = ((findData.dwFileAttributes & 16) != 16);
                    if (isNotDirectory)
                    {
                        _id++;
                        // The size joins the two 32-bit halves: a high part of 1 and a low part of
                        // 5 give 4294967301 bytes.
                        yield return
                            new FileEntry()
                            {
                                Name = findData.cFileName,
                                Path = directory,
                                RealSize = ((long)findData.nFileSizeHigh << 32) + findData.nFileSizeLow,
                                Id = (ulong)_id,
                                FileType = 1,
                                Attributes = (FileAttributes)((int)findData.dwFileAttributes)
                            };
                    }
                    else if (
                        findData.cFileName != "." &&
                        findData.cFileName != "..")
                    {
                        // Folders with the reparse-point bit 0x400 are neither yielded nor
                        // entered, so links and mount points are not followed.
                        if ((findData.dwFileAttributes & 0x400) == 0 /* not symbolic link ot mnt point*/
                            &&
                            (findData.dwFileAttributes & 0x10/*16*/) != 0) /* it is directory*/
                        {
                            // A folder's size stays 0, because the sizes of its contents are not
                            // added into it.
                            ulong subSize = 0;
                            _id++;
                            var parent = new FileEntry()
                            {
                                Name = findData.cFileName,
                                Path = directory,
                                RealSize = (long)subSize,
                                Id = (ulong)_id,
                                FileType = 2,
                                Attributes = (FileAttributes)((int)findData.dwFileAttributes)
                            };

                            // For "C:\" and "Users" this gives "C:\Users\", which is the search
                            // prefix for the recursive call and the Path its direct children
                            // carry.
                            var subDirectory = Path.Combine(directory, findData.cFileName) + Path.DirectorySeparatorChar;
                            foreach (var child in FindAllFilesInInternal(subDirectory))
                            {
                                // Only entries listed directly in this folder get its id, so a
                                // ParentId set by a deeper call is kept.
                                if (child.Path == subDirectory)
                                    child.ParentId = parent.Id;
                                yield return child;
                            }

                            // The parent comes after all its descendants, so consumers see the
                            // children before their folder; continue then moves on to the next
                            // find result.
                            yield return parent;
                            continue;
                        }
                    }
                } while (FindNextFile(findHandle, out findData));
                // The handle is closed only after FindNextFile reports no more entries, which
                // requires the caller to enumerate to the end.
                FindClose(findHandle);
            }
        }


        public bool CanRunOnDrive(string drive)
        {
            // Every drive is accepted, and the drive filtering happens in ScanAll.
            return true;
        }

        public List<FileEntry> ScanAll(bool includeRemovable = false)
        {
            var res = new List<FileEntry>();
            var drives = DriveInfo.GetDrives();
            foreach (var driveInfo in drives)
            {
                List<FileEntry> tmp = null;
                if (includeRemovable)
                {
                    // IsReady is checked before DriveFormat because reading the format of a drive
                    // that is not ready throws; only NTFS drives are scanned.
                    if ((driveInfo.DriveType == DriveType.Fixed || driveInfo.DriveType == DriveType.Removable) &&
                    driveInfo.IsReady && (driveInfo.DriveFormat == "NTFS"))
                    {
                        // Name[0] takes the letter from a name such as "C:\".
                        tmp = ScanEnumerable(driveInfo.Name[0].ToString()).ToList();
                        res.AddRange(tmp);
                    }
                }
                else
                {
                    if (driveInfo.DriveType == DriveType.Fixed &&
                    driveInfo.IsReady && (driveInfo.DriveFormat == "NTFS"))
                    {
                        tmp = ScanEnumerable(driveInfo.Name[0].ToString()).ToList();
                        res.AddRange(tmp);
                    }
                }


            }
            return res;
        }

        public List<FileEntry> Scan(string drive)
        {
            return ScanEnumerable(drive).ToList();
        }
    }
}
