/*
 * File access check outcomes; the error members carry Win32 error code values.
 */
namespace TalnoRex.Enums;

public enum FileAccessCodes
{

    UNSPECIFIED_ERROR = 0,
    ACCESSABLE = 1,
    ERROR_ACCESS_DENIED = 5,
    ERROR_SHARING_VIOLATION = 32,
    ERROR_LOCK_VIOLATION = 33
}
