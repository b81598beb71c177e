/*
 * Kinds of failure a sync operation can report, from file and folder steps to missing base or
 * target folders.
 */
namespace TalnoRex.Enums;

public enum ErrorTypes
{
    UNSPECIFIED,
    DELETION_FAILED,
    COPYING_FAILED,
    RENAMING_ERROR,
    DIRECTORY_CREATION_FAILED,
    DIRECTORY_DELETION_FAILED,
    ACCESS_DENIED,
    IOEXCEPTION,
    CANNOT_CREATE_FOLDER,
    BASEFOLDER_NOT_FOUND,
    TARGETFOLDER_NOT_FOUND,
    BASEFOLDERANDTARGETFOLDER_NOT_FOUND
}
