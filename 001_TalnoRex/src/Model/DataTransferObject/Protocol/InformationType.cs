/*
 * Why an operation was skipped; SimpleOperation uses UpToDate and TimeFilter.
 */
namespace TalnoRex.Model.DataTransferObject.Protocol
{
    public enum InformationType
    {
        ExtensionFilter,
        FileFilter,
        PathFilter,
        TimeFilter,
        FileAttributeFilter,
        UpToDate
    }
}
