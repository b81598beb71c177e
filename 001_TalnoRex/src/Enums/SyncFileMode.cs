namespace TalnoRex.Enums;

/// <summary>
/// The mode of the file.
/// </summary>
public enum SyncFileMode
{
    /// <summary>
    /// The operation to be performed on a single entry during a sync.
    /// </summary>
    COPY,
    DELETE,
    RENAME,
    RENAME_DIRECTORY,
    CREATE_DIRECTORY,
    DELETE_DIRECTORY,
    COPY_FOLDER
}
