/*
 * Lifecycle states that a logger reports through ICytaLin.Status.
 */
namespace CytaLin.Commons.Enumerations
{
    public enum CytaLinStatus
    {
        NotInitialized,
        Initialized,
        Restarting,
        ShuttingDown,
        ShutDown
    }
}
