namespace DrabeRex.Model.Telemetry.Remote.Enums
{
    /// <summary>
    /// Remote request type enum
    /// </summary>
    public enum RemoteRequestType
    {
        /// <summary>
        /// Request type POST
        /// </summary>
        Post,
        /// <summary>
        /// Request type GET
        /// </summary>
        Get
    }
}
