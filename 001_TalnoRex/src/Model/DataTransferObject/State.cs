/*
 * Phases of a sync job; a new Status starts in Setup.
 */
namespace TalnoRex.Model.DataTransferObject
{
    public enum State
    {
        Setup,
        Preparing,
        PreparingShadowCopy,
        Sync,
        Failure,
        Success,
        Stoping
    }
}
