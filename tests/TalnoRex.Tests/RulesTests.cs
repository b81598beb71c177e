/*
 * Checks the hashing, hard-link and LZ4 helpers against fixed expected results: BLAKE2s digests of
 * strings, of raw bytes and of a temp file's contents; whether a file counts as a link once a
 * second name is made with the ln command; and LZ4 chunk framing when compressing and
 * decompressing. Each test creates and removes its own temp files, and the hard-link test needs an
 * ln executable on the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LZ4;
using TalnoRex.Helpers;
using TalnoRex.Helpers.HardLink;
using Xunit;
using ZetaLongPaths;

namespace TalnoRex.Tests
{
    public class RulesTests
    {
        // Every SyncDB id is a 20-byte BLAKE2s; these digests are the published algorithm's (hashlib.blake2s(digest_size=20)).
        [Theory]
        [InlineData("", "354c9c33f735962418bdacb9479873429c34916f")]
        [InlineData("abc", "5ae3b99be29b01834c3b508521ede60438f8de17")]
        public void Blake2Hash_MatchesBlake2sVectors(string text, string digest)
        {
            Assert.Equal(digest, HashHelper.GetBlake2Hash(text));
        }

        [Fact]
        public void Blake2s256_MatchesTheRfc7693Vector()
        {
            // This calls the library directly with a 32-byte digest and compares uppercase hex
            // with BitConverter's dashes removed, so it is independent of the 20-byte helper.
            Assert.Equal("508C5E8C327C14E2E1A72BA34EEB452F37458B209ED63A294D999B4C86675982",
                BitConverter.ToString(Blake2Fast.Blake2s.ComputeHash(32, new byte[] { 0x61, 0x62, 0x63 })).Replace("-", ""));
        }

        [Fact]
        public void Blake2Hash_OfAFileIsTheHashOfItsBytes()
        {
            var path = Path.GetTempFileName();
            // File.WriteAllText without an encoding writes UTF-8 with no BOM, so the file holds
            // exactly 200 bytes and the digest covers only them.
            File.WriteAllText(path, new string('x', 200));
            Assert.Equal("4e4ce5263790d6ffce9a903495230632dc7aba4b", HashHelper.GetBlake2Hash(new ZlpFileInfo(path)));
            File.Delete(path);
        }

        [Fact]
        public void IsHardlink_CountsTheLinksOfAFile()
        {
            var path = Path.GetTempFileName();
            Assert.False(HardlinkWrapper.IsHardlink(path));
            // Without -s, ln makes a hard link, so both names share one file; WaitForExit keeps
            // the next assertion from running before the link exists.
            Process.Start("ln", path + " " + path + ".link").WaitForExit();
            Assert.True(HardlinkWrapper.IsHardlink(path));
            // Both names must go, or the data stays on disk under the .link name.
            File.Delete(path + ".link");
            File.Delete(path);
        }

        [Fact]
        public void LZ4Stream_RoundTripsSeveralChunksAndReadsStoredChunks()
        {
            // 3 MiB in which each run of 1000 bytes repeats one value, with the byte cast wrapping
            // at 256, so it compresses well and splits into three 1 MiB chunks.
            var data = Enumerable.Range(0, 3 << 20).Select(i => (byte)(i / 1000)).ToArray();
            var packed = new MemoryStream();
            // The using block disposes the compressor before packed is read, and
            // IsolateInnerStream keeps packed usable afterwards.
            using (var lz4 = new LZ4Stream(packed, CompressionMode.Compress, LZ4StreamFlags.IsolateInnerStream, 1 << 20))
                lz4.Write(data, 0, data.Length);
            Assert.True(packed.Length < data.Length / 10);
            // Chunk header: flags 1 (compressed), then the original length 1 MiB as a varint.
            Assert.Equal(new byte[] { 1, 0x80, 0x80, 0x40 }, packed.ToArray().Take(4).ToArray());
            // Without rewinding, the decompressor would start at the end and read nothing.
            packed.Position = 0;
            var unpacked = new MemoryStream();
            new LZ4Stream(packed, CompressionMode.Decompress).CopyTo(unpacked);
            Assert.Equal(data, unpacked.ToArray());

            // A stored chunk: flags 0, length 3, the bytes as they are.
            var stored = new LZ4Stream(new MemoryStream(new byte[] { 0, 3, 7, 8, 9 }), CompressionMode.Decompress);
            var buffer = new byte[8];
            // Eight bytes are asked for, but the stream holds one three-byte chunk, so Read
            // returns 3.
            Assert.Equal(3, stored.Read(buffer, 0, 8));
            Assert.Equal(new byte[] { 7, 8, 9 }, buffer.Take(3).ToArray());
        }
    }
}
