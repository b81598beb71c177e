/*
 * Sends one request to the remote registration service as POST or GET and returns its response
 * asynchronously.
 */
using PrinoTia.Model.Registration.Remote.Enums;
using PrinoTia.Model.Registration.Remote.Models;
using System.Threading.Tasks;

namespace PrinoTia.Model.Registration.Remote.Interfaces
{
  public interface IRemoteRegistrationEndpoint
  {
    Task<RemoteEndpointResponse> Request(RemoteEndpointRequest request, RemoteRequestType remoteRequestType);
  }
}
