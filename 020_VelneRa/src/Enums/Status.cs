/*
 * The state of an autostart entry: on, off or delayed.
 */
namespace VelneRa.Enums
{
    public enum Status
    {
        Activated,
        Deactivated,
        Delayed
    }
}
