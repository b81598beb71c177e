/*
 * Whom an autostart entry starts for: ActualUser or AllUsers.
 */
namespace VelneRa.Enums
{
    public enum StartUser
    {
        ActualUser,
        AllUsers
    }
}
