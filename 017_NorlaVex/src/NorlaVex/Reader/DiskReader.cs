using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace NorlaVex.Reader
{
    /// <summary>
    /// Reads a volume sector-wise. A drive letter opens the raw volume (\\.\C:); any longer name is
    /// taken as the path of a device or volume image.
    /// </summary>
    public class DiskReader : IDisposable
    {
        private const uint GenericRead = 0x80000000;
        private const uint FileShareReadWrite = 3;
        private const uint OpenExisting = 3;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode,
            IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        private readonly FileStream _stream;

        public int BytesPerSector { get; }
        public int SectorsPerCluster { get; }

        public DiskReader(string drive)
        {
            drive = drive.TrimEnd(':');
            if (drive.Length == 1)
            {
                var handle = CreateFile(@"\\.\" + drive + ":", GenericRead, FileShareReadWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
                if (handle.IsInvalid)
                    throw new IOException("Cannot open volume " + drive, Marshal.GetHRForLastWin32Error());
                _stream = new FileStream(handle, FileAccess.Read);
            }
            else
            {
                _stream = new FileStream(drive, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }

            // The boot sector tells the geometry the rest of the reads rely on.
            var bootSector = new byte[512];
            Read(bootSector, 512);
            BytesPerSector = BitConverter.ToUInt16(bootSector, 0x0B);
            SectorsPerCluster = bootSector[0x0D];
            _stream.Position = 0;
        }

        public byte[] Read(long sector, int count)
        {
            Seek(sector);
            var buffer = new byte[count];
            Read(buffer, count);
            return buffer;
        }

        /// <summary>
        /// Reads count bytes from the current position on.
        /// </summary>
        public int Read(byte[] buffer, int count)
        {
            var read = 0;
            int n;
            while (read < count && (n = _stream.Read(buffer, read, count - read)) > 0)
                read += n;
            return read;
        }

        public void Seek(long sector)
        {
            _stream.Position = sector * BytesPerSector;
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
