/*
 * Holds a file name and time, marked obsolete so compiler warnings point callers to another type.
 */
using System;

namespace drameBex
{
    [Obsolete("Just for legacy reasons, use MftTest.FileSystemScanner.FileEntry instead!")]
    public class MFTFile
    {
        public virtual string Name { get; set; }
        [Obsolete("Just for legacy reasons, use ModificationTime instead")]
        public virtual DateTime Filetime { get; set; }
    }
}
