/*
 * Hash algorithm choices for comparing files: MD5 or SHA1.
 */
namespace TalnoRex.Enums;

public enum CompareTypes
{
    MD5,
    SHA1
}
