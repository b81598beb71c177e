/*
 * Managed mirror of the Win32 BY_HANDLE_FILE_INFORMATION structure that GetFileInformationByHandle
 * fills. Sequential layout keeps fields in declared order, so reordering or retyping any field
 * breaks marshaling.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace TalnoRex.Helpers.HardLink.UnmanagedCode;

/// <summary>
/// https://learn.microsoft.com/en-us/windows/win32/api/fileapi/ns-fileapi-by_handle_file_information
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct BY_HANDLE_FILE_INFORMATION
{
    [MarshalAs(UnmanagedType.U4)]
    public uint FileAttributes;
    [MarshalAs(UnmanagedType.Struct)]
    public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
    [MarshalAs(UnmanagedType.Struct)]
    public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
    [MarshalAs(UnmanagedType.Struct)]
    public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
    [MarshalAs(UnmanagedType.U4)]
    public uint VolumeSerialNumber;
    /// <summary>
    /// The 64-bit size is (FileSizeHigh &lt;&lt; 32) | FileSizeLow. VolumeSerialNumber with
    /// FileIndexHigh and FileIndexLow identifies a file, so equal triples mean hard links to one
    /// file.
    /// </summary>
    [MarshalAs(UnmanagedType.U4)]
    public uint FileSizeHigh;
    [MarshalAs(UnmanagedType.U4)]
    public uint FileSizeLow;
    [MarshalAs(UnmanagedType.U4)]
    public uint NumberOfLinks; // This is what we need to sync unmodified hard links
    [MarshalAs(UnmanagedType.U4)]
    public uint FileIndexHigh;
    [MarshalAs(UnmanagedType.U4)]
    public uint FileIndexLow;
}
