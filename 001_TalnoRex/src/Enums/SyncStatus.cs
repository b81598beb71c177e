namespace TalnoRex.Enums;

public enum SyncStatus
{
    /// <summary>
    /// Database scan, file scan and sync phases each have a start, an ongoing and a done state.
    /// </summary>
    STARTDBSCAN,
    DBSCANDONE,
    DBSCANONGOING,
    STARTSCAN,
    SCANDONE,
    SCANONGOING,
    START,
    ONGOING,
    DONE,
    CANCELLED,
    /// <summary>
    /// wrong enum, should not be used.
    /// </summary>
    IDLE,
    ERROR,
    PAUSED
}
