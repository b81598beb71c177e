/*
 * Reasons SimpleOperation records in Error entries, from native error codes or checks.
 */
namespace TalnoRex.Model.DataTransferObject.Protocol
{
    public enum ErrorType
    {
        DiskFull,
        AccessDenied,
        NotFound,
        ExclusiveOpened,
        Unknown,
        Missing,
        Redundant
    }
}
