namespace SyncManager.Wpf.Controls;

// Estado visual da zona de arrastar e soltar do FolderSelector.
public enum DropState
{
    /// <summary>
    /// Normal is the idle state and the one restored after a drop or when the drag leaves.
    /// </summary>
    Normal,
    Valid,
    /// <summary>
    /// Invalid is only set while something is being dragged over the zone and it cannot be
    /// accepted.
    /// </summary>
    Invalid,
}
