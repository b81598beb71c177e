/*
 * Sync mode that copies files between source and sink, direction chosen by Option.
 */
using TalnoRex.Model.FileSystemOperations;
using TalnoRex.Model.Api;

namespace TalnoRex.Model.DataTransferObject.Sync
{
    public class Synchronize : ISyncModus
    {
        public SynchronizeOption Option { get; set; }
    }
}
