namespace DrabeRex.Model.Telemetry.Model
{
    using DrabeRex.Model.Telemetry.Enums;
    using Newtonsoft.Json;
    
    /// <summary>
    /// TelemetryDataPoint
    /// </summary>
    public abstract class TelemetryDataPointBase
    {
        /// <summary>
        /// Gets or sets the type of the telemetry.
        /// </summary>
        /// <value>
        /// The type of the telemetry.
        /// </value>
        [JsonProperty(PropertyName = "telemetryType"), JsonRequired]
        public TelemetryType TelemetryType { get; set; }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        [JsonProperty(PropertyName = "userId")]
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the session ID
        /// </summary>
        [JsonProperty(PropertyName = "sessionId")]
        public string SessionId { get; set; }
    }

}
