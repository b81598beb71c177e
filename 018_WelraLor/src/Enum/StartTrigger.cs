namespace WelraLor.Enum
{
    /// <summary>
    /// When a scheduled-task autostart entry starts the program.
    /// </summary>
    public enum StartTrigger
    {
        UserLogin,
        Boot,
        TimeBased
    }
}
