namespace TalnoRex.Model.DataTransferObject.Sync
{
    /// <summary>
    /// What a job does: Synchronize or Archive.
    /// </summary>
    public interface ISyncModus
    {
    }
}
