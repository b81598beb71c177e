/*
 * Gives the field layout of an unnamed NTFS non-resident attribute header, from type and length
 * through the VCN range and data-run offset to the allocated, real and initialized sizes.
 */
using System;

namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    public struct MftNonResidentUnnamedAttributeHeader
    {
        public int AttributeType;
        public int Length;
        public byte NonResidentFlag;
        public byte NameLength;
        public short OffsetToTheName;
        public short Flags;
        public short AttributeID;
        public UInt64 StartingVcn;
        public UInt64 LastVcn;
        public short OffsetToDataruns;
        public short CompressionUnitSize;
        public int Padding;
        public UInt64 AllocatedSizeOfAttribute;
        public UInt64 RealSizeOfAttribute;
        public UInt64 InitDataSizeOfStream;
    }
}
