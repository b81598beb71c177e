/*
 * Choices for comparing files: size plus timestamp, size only, or checksum.
 */
namespace SyncManager.Core.Enums;

public enum FtpComparisonStrategy
{
    SizeAndTimestamp = 0,
    SizeOnly = 1,
    ChecksumIfSupported = 2
}
