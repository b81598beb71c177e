namespace DrabeRex.Model.Telemetry.Enums
{

    /// <summary>
    /// TelemetryType
    /// </summary>
    public enum TelemetryType
    {
        /// <summary>
        /// The event
        /// </summary>
        Event = 0
    }
}
