/*
 * Builds a small NTFS image with the system tools and parses it through NtfsScanner's private
 * steps, reached by reflection, to check names, sizes, parent links and paths of the files found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using NorlaVex.FileSystemScanner;
using NorlaVex.Reader;
using Xunit;

namespace NorlaVex.Tests
{
    public class NtfsScannerTests
    {
        private static void Run(string tool, string arguments)
        {
            // Output is redirected so the tools print nothing into the test output; only the exit
            // code is checked.
            using (var process = Process.Start(new ProcessStartInfo("/usr/sbin/" + tool, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        private static object Call(NtfsScanner scanner, string method, params object[] args) =>
            typeof(NtfsScanner).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scanner, args);

        /// <summary>
        /// A volume made by mkntfs (ntfs-3g) is read through DiskReader and parsed as the scanner
        /// does after its drive checks: the MFT's data runs, every record of them, then the paths.
        /// </summary>
        [Fact]
        public void MftOfAnNtfsImage_GivesItsFilesWithSizesAndPaths()
        {
            var dir = Path.Combine(Path.GetTempPath(), "nvx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var image = Path.Combine(dir, "volume.img");
            File.WriteAllText(Path.Combine(dir, "hello.txt"), "hello!");
            File.WriteAllBytes(Path.Combine(dir, "big.bin"), new byte[100000]);
            // 8 << 20 is 8,388,608 bytes, an empty 8 MiB file for mkntfs to format.
            using (var stream = File.Create(image)) stream.SetLength(8 << 20);
            Run("mkntfs", "-F -Q -q " + image);
            Run("ntfscp", image + " " + Path.Combine(dir, "hello.txt") + " hello.txt");
            Run("ntfscp", image + " " + Path.Combine(dir, "big.bin") + " big.bin");

            var entries = new List<FileEntry>();
            using (var scanner = new NtfsScanner())
            using (var reader = new DiskReader(image))
            {
                foreach (NtfsScanner.DataRun run in (IEnumerable)Call(scanner, "GetMftFileDataruns", reader))
                {
                    // Seek takes sectors here: the run's starting cluster times sectors per
                    // cluster.
                    reader.Seek(run.Place * reader.SectorsPerCluster);
                    // Reads 1024-byte records until pos passes the run's cluster count; with
                    // 512-byte sectors and 8 sectors per cluster, a 2-cluster run gives 8192
                    // bytes, eight records.
                    for (var pos = 0; pos / reader.BytesPerSector / reader.SectorsPerCluster < run.Length; pos += 1024)
                    {
                        var record = new byte[1024];
                        reader.Read(record, 1024);
                        // Records that the scanner does not turn into a FileEntry are skipped.
                        if (Call(scanner, "GetFileEntryFromMftEntry", record, reader.SectorsPerCluster * reader.BytesPerSector) is FileEntry entry)
                            entries.Add(entry);
                    }
                }
                // CreatePaths gets the complete list and the drive letter "c"; FullPath is checked
                // after it.
                Call(scanner, "CreatePaths", entries, "c");
            }
            Directory.Delete(dir, true);

            var hello = entries.Single(e => e.Name == "hello.txt");
            var big = entries.Single(e => e.Name == "big.bin");
            var root = entries.Single(e => e.Name == ".");
            Assert.Equal(6, hello.RealSize);
            Assert.Equal(100000, big.RealSize);
            Assert.Equal(root.Id, hello.ParentId);
            // The low 48 bits of an NTFS file reference hold the record number, and the root
            // directory is record 5.
            Assert.Equal(5UL, root.Id & 0xFFFFFFFFFFFF);
            Assert.Equal(3, root.FileType);
            // Both times are local, and the file's time must lie within an hour of now.
            Assert.True(Math.Abs((hello.ModificationTime - DateTime.Now).TotalHours) < 1);
            Assert.EndsWith("hello.txt", hello.FullPath);
            Assert.Contains(entries, e => e.Name == "$MFT");
        }
    }
}
