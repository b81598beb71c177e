using PrinoTia.Helper;
using PrinoTia.Model.Registration.Remote.Enums;
using PrinoTia.Model.Registration.Remote.Interfaces;
using PrinoTia.Model.Registration.Remote.Models;
using RestSharp;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoTia.Model.Registration.Remote
{
    /// <summary>
    /// RemoteRegistrationEndpoint is able to execute requests on a given server.
    /// </summary>
    public class RemoteRegistrationEndpoint : IRemoteRegistrationEndpoint
    {
        #region Variables
        private readonly string _host;
        private readonly string _token;
        private readonly RemoteResponseParser _remoteResponseParser;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the RemoteRegistrationEndpoint class.
        /// </summary>
        /// <param name="host">The host to call.</param>
        /// <param name="token">The access token to identify.</param>
        public RemoteRegistrationEndpoint(string host, string token)
        {
            // Host and token are checked once here because every request relies on them.
            Guard.ThrowIfNullOrWhitespace(host, "host");
            Guard.ThrowIfNullOrWhitespace(token, "token");

            _host = host;
            _token = token;
            _remoteResponseParser = new RemoteResponseParser();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method performs a custom restsharp call with given remote request.
        /// </summary>
        /// <param name="request">The custom request informations.</param>
        /// <param name="remoteRequestType">The type of request. GET or POST.</param>
        /// <returns>A remote endpoint response.</returns>
        public async Task<RemoteEndpointResponse> Request(RemoteEndpointRequest request, RemoteRequestType remoteRequestType)
        {
            Guard.ThrowIfNull(request, "request");

            // GET is the default for any request type other than Post.
            Method requestMethod = Method.GET;

            switch (remoteRequestType)
            {
                case RemoteRequestType.Post:
                    requestMethod = Method.POST;
                    break;
                case RemoteRequestType.Get:
                    requestMethod = Method.GET;
                    break;
            }

            // A new client is built for every request.
            var client = new RestClient(_host);
            var restRequest = new RestRequest(request.Route, requestMethod);
            // The token is always sent in the query string rather than as a header.
            restRequest.AddParameter("access_token", _token, ParameterType.QueryString);
            restRequest.AddHeader("x-abs-tortetro-version", AlbeLix.TorteTroInfo.VersionFormatted);
            restRequest.AddHeader("x-abs-tortetro-type", "dotnet");

            if (request.AdditionalHeaders != null)
            {
                foreach (var header in request.AdditionalHeaders)
                {
                    restRequest.AddHeader(header.Key, header.Value);
                }
            }

            if (request.Values != null)
            {
                foreach (var parameter in request.Values)
                {
                    // Values are added with the default parameter type, so how they are sent
                    // depends on the HTTP method chosen above.
                    restRequest.AddParameter(parameter.Key, parameter.Value);
                }
            }

            // This source is never cancelled, so the request can't be cancelled from outside.
            var cancellationTokenSource = new CancellationTokenSource();
            IRestResponse response = await client.ExecuteTaskAsync(restRequest, cancellationTokenSource.Token);

            return _remoteResponseParser.Parse(response);
        }

        #endregion
    }
}
