namespace DrabeRex.Model.Telemetry.Remote.Enums
{
    /// <summary>
    /// Telemetrys the send status.
    /// </summary>
    public enum TelemetrySendStatus
    {
        /// <summary>
        /// The Invalid information
        /// </summary>
        InvalidInformation,

        /// <summary>
        /// The invalid access
        /// </summary>
        InvalidAccess,

        /// <summary>
        /// The too many requests
        /// </summary>
        TooManyRequests,

        /// <summary>
        /// The local exception occurred
        /// </summary>
        LocalException,

        /// <summary>
        /// The internal server error occurred
        /// </summary>
        InternalServerError,

        /// <summary>
        /// The general server error occurred
        /// </summary>
        GeneralServerError,

        /// <summary>
        /// The server maintenance ongoing
        /// </summary>
        ServerMaintenance,

        /// <summary>
        /// The unknown data point class
        /// </summary>
        UnknownDataPointClass,

        /// <summary>
        /// Blocked by flow ID which is controlled by the "telemetryFlowIdThreshold" setting
        /// </summary>
        BlockedByFlowId,

        /// <summary>
        /// Blocked bacause of the next configured telemetry upload
        /// </summary>
        BlockedByNextUploadDateTime,

        /// <summary>
        /// The request does not contain any telemetry data to send
        /// </summary>
        NoData,

        /// <summary>
        /// The request was sucessfull
        /// </summary>
        Ok,
    }
}
