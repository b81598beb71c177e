namespace DrabeRex.Model.Telemetry.Remote.Interfaces
{
    using DrabeRex.Model.Telemetry.Remote.Enums;
    using DrabeRex.Model.Telemetry.Remote.Models;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// RemoteTelemetryEndpoint interface 
    /// </summary>
    public interface IRemoteTelemetryEndpoint
    {
        /// <summary>
        /// Executes a request asynchronously.
        /// </summary>
        /// <param name="request">The request configuration.</param>
        /// <param name="remoteRequestType">Type of the remote request.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Endpoint response objects</returns>
        /// <exception cref="System.ArgumentNullException">request
        /// or
        /// remoteRequestType</exception>
        /// <exception cref="System.ArgumentException">Invalid request URI</exception>
        /// <exception cref="System.Exception">Unknown method</exception>
        Task<RemoteEndpointResponse> RequestAsync(RemoteEndpointRequest request, RemoteRequestType remoteRequestType, CancellationToken cancellationToken);
        
        /// <summary>
        /// Executes a request syncron.
        /// </summary>
        /// <param name="request">The request configuration.</param>
        /// <param name="remoteRequestType">Type of the remote request.</param>
        /// <returns>Endpoint response objects</returns>
        /// <exception cref="System.ArgumentNullException">request
        /// or
        /// remoteRequestType</exception>
        /// <exception cref="System.ArgumentException">Invalid request URI</exception>
        /// <exception cref="System.Exception">Unknown method</exception>
        RemoteEndpointResponse Request(RemoteEndpointRequest request, RemoteRequestType remoteRequestType);
    }
}
