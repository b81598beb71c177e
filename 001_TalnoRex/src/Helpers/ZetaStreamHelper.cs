/*
 * Opens FileStreams by full path, picking mode and sharing from the requested access. It also
 * checks whether a file can be opened and maps native error codes to FileAccessCodes.
 */
using System;
using System.IO;
using ZetaLongPaths;
using Microsoft.Win32.SafeHandles;
using TalnoRex.Enums;

namespace TalnoRex.Helpers
{
 
  
    class ZetaStreamHelper
    {

        public static FileAccessCodes HasFileAccess(ZlpFileInfo file, System.IO.FileAccess accessType)
        {
            FileStream stream = null;
            try
            {
                // A file that does not exist is reported ACCESSABLE without being opened.
                if (file.Exists)
                {
                    // Write checks open with FileMode.Open instead of GetFileStream, whose write
                    // mode FileMode.Create would truncate the file.
                    if (accessType == System.IO.FileAccess.Write)
                        stream = new FileStream(file.FullName, FileMode.Open, accessType, FileShare.Write);
                    else
                        stream = GetFileStream(file, accessType);
                    stream.Close();
                }
               
                return FileAccessCodes.ACCESSABLE;
            }
            catch (System.ComponentModel.Win32Exception win32E)
            {

                // 32 maps to sharing violation, 5 to access denied, 33 to lock violation and
                // anything else to unspecified; other exception types propagate.
                switch (win32E.NativeErrorCode)
                {
                    case 32:
                        {
                            return FileAccessCodes.ERROR_SHARING_VIOLATION;
                        }
                    case 5:
                        {
                            return FileAccessCodes.ERROR_ACCESS_DENIED;
                        }
                    case 33:
                        {
                            return FileAccessCodes.ERROR_LOCK_VIOLATION;
                        }
                    default:
                        {
                            return FileAccessCodes.UNSPECIFIED_ERROR;
                        }
                }

            }
            finally
            {
                // Runs after the Close above as well; closing a FileStream a second time has no
                // effect.
                if (stream != null)
                    try
                    {
                        stream.Close();
                    }
                    catch (Exception e)
                    {

                    }
            }
        }

        public static FileAccessCodes HasFileAccess(string file, System.IO.FileAccess accessType)
        {
            return HasFileAccess(new ZlpFileInfo(file), accessType);
        }

        /// <summary>
        /// /// Creates a Filestream with given Type for given FileInfo Object
        /// </summary>
        public static FileStream GetFileStream(ZlpFileInfo baseFile, System.IO.FileAccess filemode)
        {
            // Opened by path: a stream around a handle leaves the handle open on Mono after Close.
            if (filemode == System.IO.FileAccess.Read)
            {

                // OpenOrCreate creates a missing file empty; FileShare.Read lets others read but
                // not write while it is open.
                return new FileStream(baseFile.FullName, FileMode.OpenOrCreate, filemode, FileShare.Read);

            }
            else if (filemode == System.IO.FileAccess.Write)
            {
                // FileMode.Create truncates an existing file to zero length.
                return new FileStream(baseFile.FullName, FileMode.Create, filemode, FileShare.Write);

            }
            // Any other access, such as ReadWrite, opens or creates the file with no sharing.
            return new FileStream(baseFile.FullName, FileMode.OpenOrCreate, filemode, FileShare.None);
        }
    }
}
