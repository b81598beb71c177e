using System;
using System.Linq;
using NorlaVex;
using NorlaVex.Reader;

namespace NorlaVexExample
{
    /// <summary>
    /// Scans a drive ("C") and prints its ten largest files. Given the path of a volume image or
    /// device instead, it prints the geometry DiskReader finds in its boot sector.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var drive = args.Length > 0 ? args[0] : "C";
            if (drive.TrimEnd(':').Length > 1)
            {
                using (var reader = new DiskReader(drive))
                    Console.WriteLine(drive + ": " + reader.BytesPerSector + " bytes per sector, " + reader.SectorsPerCluster + " sectors per cluster");
                return;
            }

            try
            {
                using (var scanner = new DriveScanner())
                {
                    var entries = scanner.Scan(drive);
                    Console.WriteLine(entries.Count + " entries on " + drive);
                    foreach (var entry in entries.OrderByDescending(e => e.RealSize).Take(10))
                        Console.WriteLine(entry.RealSize + "\t" + entry.FullPath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Scan of " + drive + ": " + ex.GetType().Name + " " + ex.Message);
            }
        }
    }
}
