namespace DrabeRex.Model.Telemetry.Interfaces
{
    using DrabeRex.Model.Telemetry.Model;
    using DrabeRex.Model.Telemetry.Remote.Enums;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Local Telemetry Manager.
    /// </summary>
    public interface ITelemetryManager
    {
        /// <summary>
        /// Sends a telemetry data point asynchronously.
        /// </summary>
        /// <param name="pointBase">The telemetry data point.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Telemetry send status</returns>
        /// <remarks>Does not insert a new event into the local telemetry</remarks>
        Task<TelemetrySendStatus> SendTelemetryDataPointAsync(TelemetryDataPointBase pointBase, CancellationToken cancellationToken);

        /// <summary>
        /// Sends a telemetry data point syncronously.
        /// </summary>
        /// <param name="pointBase">The telemetry data point.</param>
        /// <returns>Telemetry send status</returns>
        /// <remarks>Does not insert a new event into the local telemetry</remarks>
        TelemetrySendStatus SendTelemetryDataPoint(TelemetryDataPointBase pointBase);

        /// <summary>
        /// Adds a telemetry event data point and save it locally.
        /// </summary>
        /// <param name="pointBase">The telemetry data point.</param>
        /// <remarks>Adds event at the end of the list and writes data into local .json file</remarks>
        void AddLocalTelemetryDataPoint(TelemetryDataPointBase pointBase);

        /// <summary>
        /// Sends the local telemetry data in local telemetry to remote server asynchronously.
        /// All data is organized by application.
        /// </summary>
        /// <returns>Telemetry send status</returns>
        /// <remarks>Sends in chunks of 100 per request.
        /// Removes event from local telemetry after sent succesfully.</remarks>
        Task<TelemetrySendStatus> SendLocalTelemetryAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Sends the local telemetry data in local telemetry to remote server syncronously.
        /// All data is organized by application.
        /// </summary>
        /// <param name="force">Flag to force the upload</param>
        /// <returns>Telemetry send status</returns>
        /// <remarks>Sends in chunks of 100 per request.
        /// Removes event from local telemetry after sent succesfully.</remarks>
        TelemetrySendStatus SendLocalTelemetry(bool force = false);

        /// <summary>
        /// Resets the local telemetry data and sets it to a new object.
        /// </summary>
        /// <remarks>The empty object is initialized with a new flow id (to determine which users use a local agent).</remarks>
        void ResetLocalTelemetry();

        /// <summary>
        /// Gets the count of telemetry entries.
        /// </summary>
        /// <returns>count of local telemetry entries</returns>
        /// <remarks>Gets .json file and counts contained telemetry data points.</remarks>
        int GetTelemetryEntryCount();

        /// <summary>
        /// Sets the flow id threshold.
        /// </summary>
        /// <param name="threshold">The threshold.</param>
        /// <remarks>Sets maximum daily flow id (for local agents)</remarks>
        void SetFlowIdThreshold(int threshold);
    }
}
