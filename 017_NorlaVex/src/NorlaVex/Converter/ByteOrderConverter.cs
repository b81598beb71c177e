using System;

namespace NorlaVex.Converter
{
    public static class ByteOrderConverter
    {
        /// <summary>
        /// Widths of a field, put in bits 16 and up of a field value (see NtfsOffsets).
        /// </summary>
        public const int Word = 1 << 16, DWord = 3 << 16, QWord = 7 << 16;

        /// <summary>
        /// Reads the little-endian field at baseOffset plus the field's offset, as wide as the field
        /// says.
        /// </summary>
        public static long LittleEndianToLong(byte[] data, int field, int baseOffset = 0)
        {
            var offset = baseOffset + (field & 0xFFFF);
            long value = 0;
            for (var i = field >> 16; i >= 0; i--)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        /// <summary>
        /// NTFS times count 100 ns steps since 1601 (UTC); unset or invalid times give MinValue.
        /// </summary>
        public static DateTime NtfsFileTimeToDateTime(ulong fileTime)
        {
            if (fileTime == 0 || fileTime > (ulong)DateTime.MaxValue.ToFileTimeUtc())
                return DateTime.MinValue;
            return DateTime.FromFileTime((long)fileTime);
        }
    }
}
