namespace DrabeRex.Model.Telemetry.Remote.Models
{
    using DrabeRex.Model.Telemetry.Remote.Enums;
    using System;

    /// <summary>
    /// Outcome of a send: the status and, when the server asked for it, when to try again.
    /// </summary>
    public class TelemetrySendResponse
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public TelemetrySendStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the time before which no telemetry may be sent again; null if none was asked for.
        /// </summary>
        public DateTime? RetryAfter { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetrySendResponse"/> class.
        /// </summary>
        public TelemetrySendResponse(TelemetrySendStatus status, DateTime? retryAfter = null)
        {
            Status = status;
            RetryAfter = retryAfter;
        }
    }
}
