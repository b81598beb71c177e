// Stand-in for the Blake2Fast library, which is not served here: BLAKE2s as RFC 7693 defines it
// (unkeyed, digest length 1..32 bytes). Only the members this product calls.
using System;
using Blake2Fast.Implementation;

namespace Blake2Fast
{
    public static class Blake2s
    {
        public static Blake2sHashState CreateIncrementalHasher(int digestLength) => new Blake2sHashState(digestLength);

        public static byte[] ComputeHash(int digestLength, byte[] input)
        {
            var state = new Blake2sHashState(digestLength);
            state.Update(input);
            return state.Finish();
        }
    }
}

namespace Blake2Fast.Implementation
{
    /// <summary>
    /// Blake2Fast declares Blake2sHashState as a struct, but this stub makes it a class. So here a
    /// copied variable or passed state is the same hasher as the original, and an Update through
    /// one also changes the other. In the library each copy hashes on its own.
    /// </summary>
    public class Blake2sHashState
    {
        private static readonly uint[] IV =
        {
            0x6A09E667, 0xBB67AE85, 0x3C6EF372, 0xA54FF53A, 0x510E527F, 0x9B05688C, 0x1F83D9AB, 0x5BE0CD19
        };

        private static readonly byte[][] Sigma =
        {
            new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 },
            new byte[] { 14, 10, 4, 8, 9, 15, 13, 6, 1, 12, 0, 2, 11, 7, 5, 3 },
            new byte[] { 11, 8, 12, 0, 5, 2, 15, 13, 10, 14, 3, 6, 7, 1, 9, 4 },
            new byte[] { 7, 9, 3, 1, 13, 12, 11, 14, 2, 6, 5, 10, 4, 0, 15, 8 },
            new byte[] { 9, 0, 5, 7, 2, 4, 10, 15, 14, 1, 11, 12, 6, 8, 3, 13 },
            new byte[] { 2, 12, 6, 10, 0, 11, 8, 3, 4, 13, 7, 5, 15, 14, 1, 9 },
            new byte[] { 12, 5, 1, 15, 14, 13, 4, 10, 0, 7, 6, 3, 9, 2, 8, 11 },
            new byte[] { 13, 11, 7, 14, 12, 1, 3, 9, 5, 0, 15, 4, 8, 6, 2, 10 },
            new byte[] { 6, 15, 14, 9, 11, 3, 0, 8, 12, 2, 13, 7, 1, 4, 10, 5 },
            new byte[] { 10, 2, 8, 4, 7, 6, 1, 5, 15, 11, 9, 14, 3, 12, 13, 0 }
        };

        private readonly uint[] _h = new uint[8];
        private readonly uint[] _v = new uint[16];
        private readonly uint[] _m = new uint[16];
        private readonly byte[] _block = new byte[64];
        private readonly int _digestLength;
        private int _filled;
        private ulong _counter;

        public Blake2sHashState(int digestLength)
        {
            if (digestLength < 1 || digestLength > 32) throw new ArgumentOutOfRangeException(nameof(digestLength));
            _digestLength = digestLength;
            Array.Copy(IV, _h, 8);
            _h[0] ^= 0x01010000u ^ (uint)digestLength;
        }

        public void Update(ReadOnlySpan<byte> input)
        {
            while (input.Length > 0)
            {
                // The last block is kept back until Finish, which compresses it as the final one.
                if (_filled == 64)
                {
                    _counter += 64;
                    Compress(false);
                    _filled = 0;
                }
                var n = Math.Min(64 - _filled, input.Length);
                input.Slice(0, n).CopyTo(new Span<byte>(_block, _filled, n));
                _filled += n;
                input = input.Slice(n);
            }
        }

        public byte[] Finish()
        {
            _counter += (ulong)_filled;
            Array.Clear(_block, _filled, 64 - _filled);
            Compress(true);
            var digest = new byte[_digestLength];
            for (var i = 0; i < _digestLength; i++)
                digest[i] = (byte)(_h[i / 4] >> (8 * (i % 4)));
            return digest;
        }

        private void Compress(bool last)
        {
            for (var i = 0; i < 16; i++)
                _m[i] = BitConverter.ToUInt32(_block, i * 4);
            Array.Copy(_h, _v, 8);
            Array.Copy(IV, 0, _v, 8, 8);
            _v[12] ^= (uint)_counter;
            _v[13] ^= (uint)(_counter >> 32);
            if (last) _v[14] = ~_v[14];

            foreach (var s in Sigma)
            {
                G(0, 4, 8, 12, _m[s[0]], _m[s[1]]);
                G(1, 5, 9, 13, _m[s[2]], _m[s[3]]);
                G(2, 6, 10, 14, _m[s[4]], _m[s[5]]);
                G(3, 7, 11, 15, _m[s[6]], _m[s[7]]);
                G(0, 5, 10, 15, _m[s[8]], _m[s[9]]);
                G(1, 6, 11, 12, _m[s[10]], _m[s[11]]);
                G(2, 7, 8, 13, _m[s[12]], _m[s[13]]);
                G(3, 4, 9, 14, _m[s[14]], _m[s[15]]);
            }

            for (var i = 0; i < 8; i++)
                _h[i] ^= _v[i] ^ _v[i + 8];
        }

        private void G(int a, int b, int c, int d, uint x, uint y)
        {
            _v[a] += _v[b] + x; _v[d] = Rotr(_v[d] ^ _v[a], 16);
            _v[c] += _v[d]; _v[b] = Rotr(_v[b] ^ _v[c], 12);
            _v[a] += _v[b] + y; _v[d] = Rotr(_v[d] ^ _v[a], 8);
            _v[c] += _v[d]; _v[b] = Rotr(_v[b] ^ _v[c], 7);
        }

        private static uint Rotr(uint x, int n) => (x >> n) | (x << (32 - n));
    }
}
