/*
 * Archive sub-modes: Restore unpacks entries; any other value makes SimpleOperation add new
 * entries.
 */
namespace TalnoRex.Model.DataTransferObject.Sync
{
    public enum ArchiveOption
    {
        EndTime,
        Restore
    }
}
