/*
 * Holds the file attribute bits kept in NTFS records; each member is a single bit, so several can
 * be combined with bitwise OR.
 */
using System;

namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    [Flags]
    public enum MftAttributeFileFlags
    {
        ReadOnly =1,
        Hidden = 2,
        System=4,
        
        Archive=0x20,
        Device=0x40,
        Normal=0x80,
        Temporary=0x100,
        SparseFile=0x200,
        ReparsePoint=0x400,
        Compressed=0x800,
        Offline=0x1000,
        NotContentIndexed=0x2000,
        Encrypted=0x4000,
        
        Directory=0x10000000,
        IndexView=0x20000000
    }
}
