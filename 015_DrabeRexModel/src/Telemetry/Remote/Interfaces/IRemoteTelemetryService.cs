namespace DrabeRex.Model.Telemetry.Remote.Interfaces
{
    using DrabeRex.Model.Telemetry.Local.Models;
    using DrabeRex.Model.Telemetry.Model;
    using DrabeRex.Model.Telemetry.Remote.Models;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface for remote telemetry service
    /// </summary>
    public interface IRemoteTelemetryService
    {
        /// <summary>
        /// Sends local telemetry data to remote telemetry server
        /// </summary>
        /// <param name="localTelemetryEventData">The local telemetry event data to send.</param>
        /// <returns>Response from service with error information if an error occurred</returns>
        TelemetrySendResponse SendLocalTelemetryData(List<LocalTelemetryEventData> localTelemetryEventData);

        /// <summary>
        /// Sends the local telemetry data.
        /// </summary>
        /// <param name="localTelemetryEventData">The local telemetry event data.</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <returns>Response from service with error information if an error occurred</returns>
        Task<TelemetrySendResponse> SendLocalTelemetryDataAsync(List<LocalTelemetryEventData> localTelemetryEventData, CancellationToken cancellationToken);

        /// <summary>
        /// Sends a single telemetry d.
        /// </summary>
        /// <param name="pointBase">The telemetry event data point.</param>
        /// <returns>Response from service with error information if an error occurred</returns>
        TelemetrySendResponse SendSingleTelemetry(TelemetryDataPointBase pointBase);

        /// <summary>
        /// Sends a single telemetry d.
        /// </summary>
        /// <param name="pointBase">The telemetry event data point.</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        /// <returns>Response from service with error information if an error occurred</returns>
        Task<TelemetrySendResponse> SendSingleTelemetryAsync(TelemetryDataPointBase pointBase, CancellationToken cancellationToken);
    }
}
