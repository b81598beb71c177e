namespace SyncManager.Application;

/// <summary>
/// Raised when a second execution of the same saved profile is attempted while one
/// is already running.
/// </summary>
public sealed class ProfileBusyException : Exception
{
    /// <summary>
    /// The message is user-facing text, in Portuguese like the other messages.
    /// </summary>
    public ProfileBusyException(string profileName)
        : base($"O perfil \"{profileName}\" já está em execução.")
    {
    }
}
