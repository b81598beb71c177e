namespace TalnoRex.Enums;

/// <summary>
/// Exchange Files on sides
/// </summary>
public enum ChangeDirection
{
    /// <summary>
    /// Move left to prev. Same as Right to previous direction. 
    /// </summary>
    LEFT,
    /// <summary>
    /// Move Right. Same as the left to previous direction.
    /// </summary>
    RIGHT,
    /// <summary>
    /// Left to Left (only available in single file synchronization.
    /// </summary>
    LEFTRENAME, RIGHTRENAME
}
