/*
 * Defines the contract for drive scanners: a lazy or list scan of one drive, and a scan of all
 * drives.
 */
using System.Collections.Generic;
using NorlaVex.FileSystemScanner;

namespace NorlaVex.Interface
{
    interface IDriveScanner
    {
        IEnumerable<FileEntry> ScanEnumerable(string drive);
        List<FileEntry> Scan(string drive);
        List<FileEntry> ScanAll(bool includeRemovable);
    }
}
