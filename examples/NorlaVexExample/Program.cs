// Example: NorlaVex's drive scanner. Usage: NorlaVexExample.exe [drive letter]
// Reads the MFT of every fixed NTFS drive (or of the given drive) and prints the files found. It
// needs Windows and the backup and restore privileges (run as administrator); elsewhere no NTFS
// drive is listed.
using System;
using System.Linq;
using NorlaVex;

namespace NorlaVexExample
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var scanner = new DriveScanner())
            {
                try
                {
                    var entries = args.Length > 0 ? scanner.Scan(args[0]) : scanner.ScanAll();
                    Console.WriteLine("Entries: " + entries.Count);
                    foreach (var entry in entries.Take(20))
                        Console.WriteLine("  " + entry.FullPath + " (" + entry.RealSize + " bytes)");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Cannot scan here: " + ex.GetType().Name + ": " + ex.Message);
                }
            }
        }
    }
}
