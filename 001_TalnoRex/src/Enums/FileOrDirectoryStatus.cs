namespace TalnoRex.Enums;

/// <summary>
/// File or dir status.
/// <para>
/// when idle, error or cancel happens. I clear the status. File status update happens usually when its changing.
/// </para>
/// </summary>
public enum FileOrDirectoryStatus
{
    /// <summary>
    /// Operations move in start and end pairs, such as COPY_START to COPY_END. ERROR and CANCELED
    /// can end any of these pairs.
    /// </summary>
    COPY_START,
    ONGOING,
    /// <summary>
    ///  this is used for syncInfo and ffoStatus but not for DataGridView
    /// </summary>
    CANCELED,
    RENAME_START,
    RENAME_END,
    /// <summary>
    /// Usually for syncInfo but not for ffoStatus or DataGridView. Done on one file.
    /// </summary>
    IDLE,
    ERROR,
    DELETING_START,
    DELETING_END,
    COPY_END,
    CREATING_DIRECTORY,
    DIRECTORY_CREATED,
    DELETING_DIRECTORY,
    DIRECTORY_DELETED,
    

}
