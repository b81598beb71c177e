/*
 * Reads and writes Windows shell link (.lnk) files with a byte-level parser and writer, keeping
 * only the target path, arguments and working directory. Load checks the header and skips the ID
 * list. It takes the path from LinkInfo, local or network, then reads the string blocks in their
 * fixed order and falls back to a relative path. Save always writes a Unicode link whose LinkInfo
 * holds the local path, so a saved file reloads through Load's local Unicode branch with the same
 * three values.
 */
using System;
using System.IO;
using System.Text;

namespace VelneRa.Helpers
{
    /// <summary>
    /// A shell link (.lnk): target path, arguments and working directory, loaded from and saved to
    /// the shell link binary format. A saved link names its target by local path (LinkInfo).
    /// </summary>
    public class Shortcut
    {
        /// <summary>
        /// Header link-flag bits; Load looks at only these and ignores every other flag in a loaded
        /// file.
        /// </summary>
        private const int HasLinkTargetIdList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8,
            HasWorkingDir = 0x10, HasArguments = 0x20, IsUnicode = 0x80;

        /// <summary>
        /// The class id every shell link header must carry; Load rejects files without it and Save
        /// writes it.
        /// </summary>
        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        public Shortcut()
        {
        }

        public Shortcut(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        public void Load(string linkFile)
        {
            var data = File.ReadAllBytes(linkFile);
            // Checked left to right, so a file shorter than the 0x4C-byte header is rejected
            // before any field is read.
            if (data.Length < 0x4C || BitConverter.ToInt32(data, 0) != 0x4C || new Guid(Sub(data, 4, 16)) != LinkClsid)
                throw new InvalidDataException(linkFile + " is no shell link");

            // Flags sit at 0x14, after the 4-byte header size and the 16-byte class id; the blocks
            // begin right after the header.
            var flags = BitConverter.ToInt32(data, 0x14);
            var pos = 0x4C;
            string path = null;
            if ((flags & HasLinkTargetIdList) != 0) pos += 2 + BitConverter.ToUInt16(data, pos);
            if ((flags & HasLinkInfo) != 0)
            {
                var headerSize = BitConverter.ToInt32(data, pos + 4);
                var infoFlags = BitConverter.ToInt32(data, pos + 8);
                // Headers of at least 0x24 bytes carry Unicode offsets, and those are used; the
                // suffix is read first because both branches need it.
                var suffix = headerSize >= 0x24 ? ReadZ(data, pos + Int(data, pos + 0x20), true) : ReadZ(data, pos + Int(data, pos + 0x18), false);
                if ((infoFlags & 1) != 0)
                    path = (headerSize >= 0x24 ? ReadZ(data, pos + Int(data, pos + 0x1C), true) : ReadZ(data, pos + Int(data, pos + 0x10), false)) + suffix;
                else if ((infoFlags & 2) != 0)
                {
                    // In the network branch the share name is an ANSI string inside the network
                    // block, and a non-empty suffix is joined to it with a backslash.
                    var network = pos + Int(data, pos + 0x14);
                    path = ReadZ(data, network + Int(data, network + 8), false);
                    if (!string.IsNullOrEmpty(suffix)) path += "\\" + suffix;
                }

                // LinkInfo begins with its own total size, so this moves past it whichever branch
                // ran.
                pos += Int(data, pos);
            }

            var unicode = (flags & IsUnicode) != 0;
            // Reads one counted string block when its flag is set; the count is in characters,
            // doubled for Unicode, and pos moves past the block.
            string Next(int flag)
            {
                if ((flags & flag) == 0) return null;
                var count = BitConverter.ToUInt16(data, pos) * (unicode ? 2 : 1);
                pos += 2 + count;
                return (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, pos - count, count);
            }

            // Name is read only to move past it; the blocks have to be read in this order.
            Next(HasName);
            var relativePath = Next(HasRelativePath);
            WorkingDirectory = Next(HasWorkingDir);
            Arguments = Next(HasArguments);

            // Without LinkInfo the relative path is resolved against the link file's folder, e.g.
            // ..\app.exe beside C:\Links\x.lnk gives C:\app.exe.
            if (path == null && relativePath != null)
                path = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(linkFile)) ?? "", relativePath));
            Path = path;
        }

        public void Save(string linkFile)
        {
            // Checked before File.Create, so a shortcut without a target never truncates an
            // existing file.
            if (string.IsNullOrEmpty(Path)) throw new InvalidOperationException("The shortcut has no target path");

            using (var writer = new BinaryWriter(File.Create(linkFile)))
            {
                var flags = HasLinkInfo | IsUnicode;
                if (!string.IsNullOrEmpty(WorkingDirectory)) flags |= HasWorkingDir;
                if (!string.IsNullOrEmpty(Arguments)) flags |= HasArguments;

                // header: size, class id, flags, attributes, three file times, size, icon, show normal, hot key, reserved
                writer.Write(0x4C);
                writer.Write(LinkClsid.ToByteArray());
                writer.Write(flags);
                writer.Write(0);
                writer.Write(new byte[24]);
                writer.Write(0);
                writer.Write(0);
                writer.Write(1);
                writer.Write(new byte[12]);

                // LinkInfo with a volume id (fixed drive, no label), the local base path in ANSI and
                // Unicode and empty path suffixes
                var ansiPath = Encoding.Default.GetBytes(Path + "\0");
                var unicodePath = Encoding.Unicode.GetBytes(Path + "\0");
                const int volumeIdSize = 0x11, header = 0x24;
                var localBasePath = header + volumeIdSize;
                var suffix = localBasePath + ansiPath.Length;
                var localBasePathUnicode = suffix + 1;
                var suffixUnicode = localBasePathUnicode + unicodePath.Length;
                // LinkInfo ends after the 2-byte Unicode suffix; for C:\a the local path is at 53,
                // the ANSI suffix at 58, the Unicode path at 59, the Unicode suffix at 69, and the
                // size is 71.
                writer.Write(suffixUnicode + 2);
                writer.Write(header);
                writer.Write(1);
                writer.Write(header);
                writer.Write(localBasePath);
                writer.Write(0);
                writer.Write(suffix);
                writer.Write(localBasePathUnicode);
                writer.Write(suffixUnicode);
                // Volume id: this size field, three ints and one zero byte for the empty label, 17
                // bytes in all as volumeIdSize says.
                writer.Write(volumeIdSize);
                writer.Write(3);
                writer.Write(0);
                writer.Write(0x10);
                writer.Write((byte) 0);
                writer.Write(ansiPath);
                // Empty ANSI suffix, then the Unicode path and its empty 2-byte suffix, each at
                // the offset computed above.
                writer.Write((byte) 0);
                writer.Write(unicodePath);
                writer.Write((short) 0);

                // Written in the order Load reads them; empty values are skipped, just as their
                // flags were left unset, and each length counts characters.
                foreach (var text in new[] { WorkingDirectory, Arguments })
                {
                    if (string.IsNullOrEmpty(text)) continue;
                    writer.Write((ushort) text.Length);
                    writer.Write(Encoding.Unicode.GetBytes(text));
                }

                // terminal block
                writer.Write(0);
            }
        }

        private static int Int(byte[] data, int offset) => BitConverter.ToInt32(data, offset);

        private static byte[] Sub(byte[] data, int offset, int count)
        {
            var result = new byte[count];
            Array.Copy(data, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// Reads up to the terminator: a zero byte for ANSI, or a zero 2-byte unit, stepping two
        /// bytes at a time, for Unicode.
        /// </summary>
        private static string ReadZ(byte[] data, int offset, bool unicode)
        {
            var end = offset;
            if (unicode)
            {
                while (data[end] != 0 || data[end + 1] != 0) end += 2;
                return Encoding.Unicode.GetString(data, offset, end - offset);
            }

            while (data[end] != 0) end++;
            return Encoding.Default.GetString(data, offset, end - offset);
        }
    }
}
