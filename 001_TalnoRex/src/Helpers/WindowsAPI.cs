/*
 * Declares the kernel32 entry points and marshaled structs used for object IDs and file indexes.
 * CreateFile opens a handle, DeviceIoControl sends file-system control codes to it, and
 * GetFileInformationByHandle fills BY_HANDLE_FILE_INFORMATION. Struct fields are marshaled in
 * declaration order, so that order must match the native layout.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32.SafeHandles;

namespace TalnoRex.Helpers
{
    class WindowsApi
    {
        /// <summary>
        /// The GENERIC_READ access bit written as a signed int, matching the int dwDesiredAccess
        /// parameter of CreateFile below.
        /// </summary>
        internal const int GENERIC_READ = -2147483648;
        /// <summary>
        /// Needed to open directories, not just files, through CreateFile.
        /// </summary>
        internal const int FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;


        internal const int OPEN_EXISTING = 3;


        /// <summary>
        /// SetLastError = true lets callers read the failure code with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(
          [In] SafeFileHandle hDevice,
          [In] uint dwIoControlCode,
          [In] IntPtr lpInBuffer,
          [In] uint nInBufferSize,
          [Out] IntPtr lpOutBuffer,
          [In] int nOutBufferSize,
          ref uint lpBytesReturned,
          [In] IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeFileHandle CreateFile(
          [In] string fileName,
          [In] int dwDesiredAccess,
          [In] FileShare dwShareMode,
          [In] IntPtr securityAttrs_MustBeZero,
          [In] FileMode dwCreationDisposition,
          [In] int dwFlagsAndAttributes,
          [In] IntPtr hTemplateFile_MustBeZero);


        /// <summary>
        /// Takes a raw IntPtr, so the caller must keep the owning handle open for the duration of
        /// the call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetFileInformationByHandle(
            IntPtr hFile,
            out BY_HANDLE_FILE_INFORMATION lpFileInformation);


     

        public struct FILE_OBJECTID_BUFFER
        {
            /// <summary>
            /// SizeConst sets how many bytes are marshaled inline for each fixed array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] ObjectId; // Uniquely identifies a file within a volume.

            public Union BirthInfo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] ExtendedInfo;

            public struct Union
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                public byte[] BirthVolumeId;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                public byte[] BirthObjectId;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
                public byte[] DomainId;
            }
        }



        /// <summary>
        /// The file index is split across FileIndexHigh and FileIndexLow and is combined as in
        /// GetFileId.
        /// </summary>
        public struct BY_HANDLE_FILE_INFORMATION
        {
            public uint FileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            public uint VolumeSerialNumber;
            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint NumberOfLinks;
            public uint FileIndexHigh;
            public uint FileIndexLow;
        };
    }

}
