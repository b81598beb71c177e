/*
 * Outcomes a protocol entry can record for a file or folder operation.
 */
namespace TalnoRex.Model.DataTransferObject.Protocol
{   public enum Action
    {
        Skipped,
        Transfered,
        Deleted,
        Created,
        Restored,
        Archived
    }
}
