// Stand-in for lz4net's LZ4Stream (namespace LZ4), which is not served here. It writes and reads
// lz4net's own chunk format, so archives made by either stay readable: per chunk a varint of flags
// (1 compressed, 2 high compression), a varint of the original length, for compressed chunks a
// varint of the compressed length, then the bytes. The block codec is K4os.Compression.LZ4.
using System;
using System.IO;
using System.IO.Compression;
using K4os.Compression.LZ4;

namespace LZ4
{
    /// <summary>
    /// Writes collect caller bytes in one block of at least 16 bytes and emit it as a chunk when it
    /// is full, on Flush or on Dispose. Reads pull chunks one at a time, skip empty ones and hand
    /// out their bytes. Write and Read each throw unless the mode fixed at construction allows
    /// them, so one instance either only writes or only reads, and _buffer, _offset and _length
    /// serve that one direction.
    /// </summary>
    [Flags]
    public enum LZ4StreamFlags
    {
        None = 0,
        InteractiveRead = 1,
        HighCompression = 2,
        IsolateInnerStream = 4,
        Default = None
    }

    public class LZ4Stream : Stream
    {
        private const int Compressed = 1, HighCompression = 2;

        private readonly Stream _inner;
        private readonly CompressionMode _mode;
        private readonly bool _interactiveRead, _highCompression, _isolateInner;
        private readonly int _blockSize;
        private byte[] _buffer;
        private int _offset, _length;

        public LZ4Stream(Stream innerStream, CompressionMode compressionMode, LZ4StreamFlags flags = LZ4StreamFlags.Default, int blockSize = 1 << 20)
        {
            _inner = innerStream;
            _mode = compressionMode;
            _interactiveRead = (flags & LZ4StreamFlags.InteractiveRead) != 0;
            _highCompression = (flags & LZ4StreamFlags.HighCompression) != 0;
            _isolateInner = (flags & LZ4StreamFlags.IsolateInnerStream) != 0;
            _blockSize = Math.Max(16, blockSize);
        }

        public override bool CanRead => _mode == CompressionMode.Decompress;
        public override bool CanWrite => _mode == CompressionMode.Compress;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!CanWrite) throw new NotSupportedException();
            if (_buffer == null) _buffer = new byte[_blockSize];
            while (count > 0)
            {
                var n = Math.Min(count, _blockSize - _offset);
                Buffer.BlockCopy(buffer, offset, _buffer, _offset, n);
                _offset += n; offset += n; count -= n;
                if (_offset == _blockSize) FlushChunk();
            }
        }

        private void FlushChunk()
        {
            if (_offset <= 0) return;
            var compressed = new byte[LZ4Codec.MaximumOutputSize(_offset)];
            var length = LZ4Codec.Encode(_buffer, 0, _offset, compressed, 0, compressed.Length, _highCompression ? LZ4Level.L09_HC : LZ4Level.L00_FAST);
            var isCompressed = length > 0 && length < _offset;
            // A chunk that does not shrink is stored as it is.
            WriteVarInt((isCompressed ? Compressed : 0) | (_highCompression ? HighCompression : 0));
            WriteVarInt(_offset);
            if (isCompressed) WriteVarInt(length);
            else { compressed = _buffer; length = _offset; }
            _inner.Write(compressed, 0, length);
            _offset = 0;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!CanRead) throw new NotSupportedException();
            var total = 0;
            while (count > 0)
            {
                if (_offset >= _length && !NextChunk()) break;
                var n = Math.Min(count, _length - _offset);
                Buffer.BlockCopy(_buffer, _offset, buffer, offset, n);
                _offset += n; offset += n; count -= n; total += n;
                // Interactive reads return what the current chunk holds instead of waiting for more.
                if (_interactiveRead) break;
            }
            return total;
        }

        private bool NextChunk()
        {
            do
            {
                var flags = ReadVarInt(true);
                if (flags < 0) return false;
                if ((flags >> 2) != 0) throw new NotSupportedException("Chunks with multiple passes are not supported.");
                var originalLength = ReadVarInt(false);
                var compressedLength = (flags & Compressed) != 0 ? ReadVarInt(false) : originalLength;
                if (compressedLength > originalLength) throw new EndOfStreamException("Corrupted LZ4 chunk");
                var chunk = ReadExactly(compressedLength);
                if ((flags & Compressed) == 0)
                {
                    _buffer = chunk;
                }
                else
                {
                    _buffer = new byte[originalLength];
                    if (LZ4Codec.Decode(chunk, 0, compressedLength, _buffer, 0, originalLength) != originalLength)
                        throw new InvalidDataException("Corrupted LZ4 chunk");
                }
                _length = originalLength;
                _offset = 0;
            } while (_length == 0);
            return true;
        }

        private byte[] ReadExactly(int count)
        {
            var result = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = _inner.Read(result, read, count - read)) <= 0)
                    throw new EndOfStreamException("Truncated LZ4 chunk");
            return result;
        }

        private void WriteVarInt(int value)
        {
            var v = (uint)value;
            while (v >= 0x80)
            {
                _inner.WriteByte((byte)(v | 0x80));
                v >>= 7;
            }
            _inner.WriteByte((byte)v);
        }

        /// <summary>
        /// -1 at a clean end of stream when allowed there; a varint cut short is an error.
        /// </summary>
        private int ReadVarInt(bool endAllowed)
        {
            int result = 0, shift = 0, b;
            do
            {
                b = _inner.ReadByte();
                if (b < 0)
                {
                    if (endAllowed && shift == 0) return -1;
                    throw new EndOfStreamException("Truncated LZ4 chunk header");
                }
                result |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return result;
        }

        public override void Flush()
        {
            if (CanWrite) FlushChunk();
            _inner.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && CanWrite && _buffer != null) FlushChunk();
            }
            finally
            {
                if (disposing && !_isolateInner) _inner.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
