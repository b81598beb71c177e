/*
 * Sync mode that stores files as zip entries or restores them, chosen by Option.
 */
using TalnoRex.Model.FileSystemOperations;
using TalnoRex.Model.Api;

namespace TalnoRex.Model.DataTransferObject.Sync
{
    public class Archive : ISyncModus
    {
        public ArchiveOption Option { get; set; }
    }
}
