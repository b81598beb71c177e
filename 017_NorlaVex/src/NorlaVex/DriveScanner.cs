/*
 * Scans drives through an NTFS scanner. When a call fails, it swaps in a Win32 API indexer and
 * repeats the call. The swap stays in _scanner, so later calls use the indexer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorlaVex.Interface;

namespace NorlaVex
{
    public class DriveScanner : IDriveScanner, IDisposable
    {
        IDriveScanner _scanner;

        public DriveScanner()
        {
            _scanner = new NtfsScanner();
        }

        /// <summary>
        /// The cast yields null once _scanner holds the indexer, so only the NTFS scanner is
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            (_scanner as NtfsScanner)?.Dispose();
        }

        public IEnumerable<FileSystemScanner.FileEntry> ScanEnumerable(string drive)
        {
            try
            {
                // Only exceptions from this call fall back. Exceptions raised later, while the
                // caller enumerates, escape the try.
                return _scanner.ScanEnumerable(drive);
            }
            catch (Exception)
            {
                _scanner = new NorlaVex.AlternativeScanner.Win32ApiIndexer();
                return _scanner.ScanEnumerable(drive);
            }
        }

        public List<FileSystemScanner.FileEntry> ScanAll(bool includeRemovable = false)
        {
            try
            {
                return _scanner.ScanAll(includeRemovable);
            }
            catch (ArgumentException)
            {
                // Only an ArgumentException triggers the fallback here; other exceptions
                // propagate.
                _scanner = new NorlaVex.AlternativeScanner.Win32ApiIndexer();
                return _scanner.ScanAll(includeRemovable);
            }
        }

        public List<FileSystemScanner.FileEntry> Scan(string drive)
        {
            try
            {
                // ToList enumerates inside the try, so failures during enumeration also fall back.
                return _scanner.Scan(drive).ToList();
            }
            catch (Exception)
            {
                _scanner = new NorlaVex.AlternativeScanner.Win32ApiIndexer();
                return _scanner.Scan(drive);
            }
        }
    }
}
