/*
 * Gives the field layout of an unnamed NTFS resident attribute header, ending with the length and
 * offset of the value stored inside the record.
 */
using System;

namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    public struct MftResidentUnnamedAttributeHeader
    {
        public int AttributeType;
        public int Length;
        public byte NonResidentFlag;
        public byte NameLength;
        public short OffsetToTheName;
        public short Flags;
        public short AttributeID;
        public int LengthOfTheAttribute;
        public short OffsetToTheAttribute;
        public byte IndexedFlag;
        public byte Padding;
    }
}
