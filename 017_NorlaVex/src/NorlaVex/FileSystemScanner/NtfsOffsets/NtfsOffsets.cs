using static NorlaVex.Converter.ByteOrderConverter;

namespace NorlaVex.FileSystemScanner.NtfsOffsets
{
    // Every value is the byte offset of a field, with its width in bytes (less one) in bits 16 and
    // up, as ByteOrderConverter.LittleEndianToLong reads it. One-byte fields are the plain offset.

    public enum BootSector
    {
        SectorsPerCluster = 0x0D,
        MftOffset = 0x30 | QWord
    }

    /// <summary>
    /// Header of an MFT record ("FILE"), NTFS 3.1 layout.
    /// </summary>
    public enum Mft
    {
        SequenceValue = 0x10 | Word,
        FirstAttribute = 0x14 | Word,
        FileType = 0x16 | Word,
        MftRecordNumber = 0x2C | DWord,
        UpdateSequenceNumber = 0x30 | Word,
        UpdateSequenceArray = 0x32 | Word
    }

    public enum MftAttributeHeaderOffsets
    {
        AttributeType = 0x00 | DWord,
        Length = 0x04 | DWord,
        NonResidentFlag = 0x08
    }

    public enum MftResidentAttributeHeaderOffsets
    {
        LengthOfAttribute = 0x10 | DWord,
        OffsetToAttribute = 0x14 | Word
    }

    public enum MftNonResidentAttributeHeaderOffsets
    {
        OffsetToDataruns = 0x20 | Word,
        AllocatedSizeOfAttribute = 0x28 | QWord,
        RealSizeOfAttribute = 0x30 | QWord
    }

    /// <summary>
    /// Value of the $FILE_NAME attribute; the name itself starts at 0x42.
    /// </summary>
    public enum MftAttributeFile
    {
        FileReferenceToParent = 0x00 | QWord,
        FileCreationTime = 0x08 | QWord,
        FileModificationTime = 0x10 | QWord,
        FileAccessTime = 0x20 | QWord,
        AllocatedSize = 0x28 | QWord,
        RealSize = 0x30 | QWord,
        FileFlags = 0x38 | DWord,
        FileNameLength = 0x40
    }

    /// <summary>
    /// Value of the $STANDARD_INFORMATION attribute.
    /// </summary>
    public enum MftAttributeStandardInformation
    {
        FileCreationTime = 0x00 | QWord,
        FileModificationTime = 0x08 | QWord,
        FileAccessTime = 0x18 | QWord,
        QuotaCharged = 0x38 | QWord,
        UpdateSequenceNumber = 0x40 | QWord
    }

    public enum AttributeType
    {
        StandardInformation = 0x10,
        FileName = 0x30,
        Data = 0x80,
        IndexAllocation = 0xA0,
        End = -1
    }
}
