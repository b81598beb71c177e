/*
 * The three kinds of place an autostart entry is kept.
 */
namespace VelneRa.Enums
{
    public enum Location
    {
        Autostart,
        Registry,
        TaskScheduler
    }
}
