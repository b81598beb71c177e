/*
 * Reads file-system identifiers. GetFolderObjectID opens a directory handle and asks for its
 * object ID, falling back to a request that creates one when needed. It returns the 16 ID bytes as
 * reversed hex, or null on any failure. GetFileId reads a file handle's 64-bit file index and
 * returns it as hex.
 */
using System;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using System.IO;
using TalnoRex.Helpers;
using System.Runtime.InteropServices;
using ZetaLongPaths;

namespace TalnoRex.Helpers
{
    public class ObjectIDHelper
    {
        const uint FSCTL_GET_OBJECT_ID = 0x0009003C;
        const uint FSCTL_CREATE_OR_GET_OBJECT_ID = 0x00090078;


        /// <summary>
        /// Returns a FILE_OBJECTID_BUFFER for the folder
        /// https://stackoverflow.com/questions/1441823/windows-get-file-identifier-or-file-id/1441827#1441827
        /// </summary>
        /// <param name="path">Path into the Folder</param>
        /// <returns></returns>
        private static WindowsApi.FILE_OBJECTID_BUFFER GetFolderIdBuffer(string path)
        {
            // FILE_FLAG_BACKUP_SEMANTICS is what lets CreateFile open a directory handle.
            using (SafeFileHandle fileHandle = WindowsApi.CreateFile(
                path,
                WindowsApi.GENERIC_READ,
              FileShare.Read,
                IntPtr.Zero,
                FileMode.Open,
                WindowsApi.FILE_FLAG_BACKUP_SEMANTICS,
                IntPtr.Zero))
            {
                // An invalid handle becomes a Win32Exception carrying the last native error code,
                // which GetFolderObjectID turns into null.
                if (fileHandle == null || fileHandle.IsInvalid)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                WindowsApi.FILE_OBJECTID_BUFFER fileIdBuffer = new WindowsApi.FILE_OBJECTID_BUFFER();
                var outBufferSize = Marshal.SizeOf(fileIdBuffer);
                // Unmanaged output buffer sized from the marshaled struct layout; it is freed once
                // the struct has been copied out.
                IntPtr outBuffer = Marshal.AllocHGlobal(outBufferSize);
                uint bytesReturned = 0;
                bool isSuccess = WindowsApi.DeviceIoControl(
                  fileHandle, FSCTL_GET_OBJECT_ID,
                  IntPtr.Zero, 0, outBuffer,
                  outBufferSize, ref bytesReturned, IntPtr.Zero);

                // The read-only request comes first; only if it fails is the create-or-get request
                // sent, which can assign a new ID to the folder.
                if (!isSuccess)
                {
                    isSuccess = WindowsApi.DeviceIoControl(
                      fileHandle, FSCTL_CREATE_OR_GET_OBJECT_ID,
                      IntPtr.Zero, 0, outBuffer,
                      outBufferSize, ref bytesReturned, IntPtr.Zero);
                }

                if (!isSuccess)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
                Type type = typeof(WindowsApi.FILE_OBJECTID_BUFFER);
                WindowsApi.FILE_OBJECTID_BUFFER objectId = (WindowsApi.FILE_OBJECTID_BUFFER)Marshal.PtrToStructure(outBuffer, type);
                Marshal.FreeHGlobal(outBuffer);
                return objectId;
            }
        }

        /// <summary>
        /// Returns the hex string ObjectID of a folder path
        /// If the Folder has no ID it will be created for NTFS Filesystems
        /// </summary>
        /// <param name="path">path into a folder or the folder itself</param>
        /// <returns>returns Object ID of folder or null if not supported</returns>
        public static string GetFolderObjectID(string path)
        {
            try
            {
                var objId = GetFolderIdBuffer(path);

                // Bytes are reversed before formatting, so byte 0 becomes the last two of the 32
                // hex characters.
                return Enumerable.Reverse(objId.ObjectId).Select(x => x.ToString("x2")).Aggregate(string.Concat).ToString();
            }
            catch 
            {
                // Any exception, including open errors or unsupported file systems, yields null.
                return null;
            }
        }

        public static string GetFileId(string path)
        {
            // OpenOrCreate with ReadWrite needs write access and creates an empty file if the path
            // does not exist.
            using (var fs = System.IO.File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                WindowsApi.BY_HANDLE_FILE_INFORMATION objectFileInfo;
                WindowsApi.GetFileInformationByHandle(fs.SafeFileHandle.DangerousGetHandle(), out objectFileInfo);
                // The high word is shifted up and ORed with the low word, then printed as hex
                // without padding: high 1 and low 0x2A give "10000002a".
                return $"{((ulong)objectFileInfo.FileIndexHigh << 32) | objectFileInfo.FileIndexLow:x}";
            }
        }
    }
}
