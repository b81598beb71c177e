/*
 * Wraps native hard-link calls: creating and deleting links, and reading a file's handle
 * information to get its link count and 64-bit file index. IsHardlink goes through GetFileInfo,
 * which swallows open failures and returns an all-zero record, so unreadable files count as not
 * linked.
 */
using TalnoRex.Helpers.HardLink.UnmanagedCode;
using System;
using System.Linq;
using System.IO;
using ZetaLongPaths;

namespace TalnoRex.Helpers.HardLink
{
    public class HardlinkWrapper
    {

        /// <summary>
        /// Creates a hardlink to an existing file.
        /// </summary>
        /// <param name="newFilePath">filepath of the new link</param>
        /// <param name="existingFilePath">filepath of the existing file</param>
        /// <returns></returns>
        public static bool CreateHardlink(string newFilePath, string existingFilePath)
        {
            // Argument order matters: the new link path comes first and the existing file second;
            // IntPtr.Zero passes no security attributes.
            return TalnoRex.Helpers.HardLink.UnmanagedCode.HardlinkManager.CreateHardLink(newFilePath, existingFilePath, IntPtr.Zero);
        }

        public static bool RemoveHardlink(string filePath)
        {
            // Deletes only this name; other hard links to the same data keep that data alive.
            return TalnoRex.Helpers.HardLink.UnmanagedCode.HardlinkManager.DeleteFile(filePath);

        }

        static public BY_HANDLE_FILE_INFORMATION GetFileInfo(string filePath)
        {
            BY_HANDLE_FILE_INFORMATION objectFileInfo = new BY_HANDLE_FILE_INFORMATION();
            FileStream fs = null;
            try
            {
                // FileShare.ReadWrite lets the information be read even while other processes have
                // the file open for writing.
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                TalnoRex.Helpers.HardLink.UnmanagedCode.HardlinkManager.GetFileInformationByHandle(fs.SafeFileHandle, out objectFileInfo);
                return objectFileInfo;
            }
            catch (UnauthorizedAccessException)
            {
                // Failures return the default record, so NumberOfLinks is 0 and IsHardlink reports
                // false.
                return objectFileInfo;
            }
            catch (FileNotFoundException)
            {
                return objectFileInfo;
            }
            catch (IOException)
            {
                return objectFileInfo;
            }
            finally

            {
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }

                }
                catch (Exception)
                { }
            }

        }
        public static bool IsHardlink(ZlpFileInfo filepath)
        {
            var file = filepath.GetFullPath();
            return IsHardlink(file.ToString());
        }

        public static bool IsHardlink(string filepath)
        {
            var fileinfo = GetFileInfo(filepath);
            // A file with one name has one link; two or more names for the same data give a count
            // above 1.
            if (fileinfo.NumberOfLinks > 1)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Gets the 64 bit file index from the file information
        /// </summary>
        /// <param name="info"></param>
        /// <returns>combined file index</returns>
        public static ulong GetFileIndex(BY_HANDLE_FILE_INFORMATION info)
        {
            // Example: FileIndexHigh 1 and FileIndexLow 2 give 4294967296 + 2 = 4294967298; the
            // cast to ulong comes before the shift, so the high word is not lost.
            return info.FileIndexLow + ((ulong)info.FileIndexHigh << 32);

        }
    }



}
