/*
 * Sends a RemoteEndpointRequest and returns its RemoteEndpointResponse, either asynchronously with
 * cancellation support or as a blocking call.
 */
using EltaNo.Model.Remote.Models;
using System.Threading;
using System.Threading.Tasks;

namespace EltaNo.Model.Remote.Interfaces
{
    public interface IRemoteUpdateEndpoint
    {
        Task<RemoteEndpointResponse> RequestAsync(RemoteEndpointRequest request, CancellationToken cancellationToken);

        RemoteEndpointResponse Request(RemoteEndpointRequest request);
    }
}
