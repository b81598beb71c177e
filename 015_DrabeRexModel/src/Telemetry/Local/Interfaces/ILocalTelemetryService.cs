namespace DrabeRex.Model.Telemetry.Local.Interfaces
{
    using DrabeRex.Model.Telemetry.Local.Models;
    using DrabeRex.Model.Telemetry.Model;
    using System;

    /// <summary>
    /// ILocalTelemetryService interface
    /// </summary>
    public interface ILocalTelemetryService
    {
        /// <summary>
        /// Adds the telemetry data.
        /// </summary>
        /// <param name="telemetryDataPointBase">The telemetry data point.</param>
        void AddTelemetryData(TelemetryDataPointBase telemetryDataPointBase);

        /// <summary>
        /// Gets the telemetry container.
        /// </summary>
        /// <returns>Returns the container</returns>
        LocalTelemetryContainer GetTelemetryContainer();

        /// <summary>
        /// Clears the telemetry container data.
        /// </summary>
        void ClearTelemetryContainerData();

        /// <summary>
        /// Resets the telemetry container.
        /// </summary>
        void ResetTelemetryContainer();

        /// <summary>
        /// Sets the retry after date time.
        /// </summary>
        /// <param name="dateTime">Date time when next telemetry upload is possible.</param>
        void SetRetryAfterDateTime(DateTime dateTime);

        /// <summary>
        /// Sets the next local upload date time.
        /// </summary>
        /// <param name="dateTime">Date time.</param>
        void SetNextLocalUploadDateTime(DateTime dateTime);

        /// <summary>
        /// Check if telemetry call is blocked by Retry-after header
        /// </summary>
        /// <returns>True if telemetry call is blocked, false if not</returns>
        bool TelemetryCallBlockedByRetryAfterHeader();

        /// <summary>
        /// Check if telemetry call is blocked by pre-defined local upload time
        /// </summary>
        /// <returns>True if telemetry call is blocked, false if not</returns>
        bool TelemetryCallBlockedByNextUploadDateTime();

        /// <summary>
        /// Check if telemetry call is blocked by flow id
        /// </summary>
        /// <returns>True if telemetry call is blocked, false if not</returns>
        bool TelemetryCallBlockedByFlowId(int threshold);
        
        /// <summary>
        /// Sets the uuid.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        void SetUuid(string uuid);

        /// <summary>
        /// Gets the uuid.
        /// </summary>
        /// <returns>The uuid as string</returns>
        string GetUuid();
    }
}
