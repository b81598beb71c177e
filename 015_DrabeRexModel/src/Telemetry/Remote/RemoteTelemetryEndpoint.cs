/*
 * Sends one HTTP request per call to the configured host and wraps the reply in a
 * RemoteEndpointResponse. Each call builds a fresh RestSharp client and request, adds the access
 * token and request values as query parameters, adds three identifying headers, and attaches the
 * body as JSON only for POST. RequestAsync runs the same synchronous Request on the thread pool.
 */
namespace DrabeRex.Model.Telemetry.Remote
{
    using AlbeLix.Models;
    using CytaLin.Commons.Interfaces;
    using DrabeRex.Model.Helper;
    using DrabeRex.Model.Telemetry.Remote.Enums;
    using DrabeRex.Model.Telemetry.Remote.Interfaces;
    using DrabeRex.Model.Telemetry.Remote.Models;
    using RestSharp;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Talks HTTP to the telemetry server at the given host.
    /// </summary>
    public class RemoteTelemetryEndpoint : IRemoteTelemetryEndpoint
    {
        private readonly AppInformation _appInformation;
        private readonly ICytaLin _logger;
        private readonly string _host;
        private readonly string _token;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteTelemetryEndpoint"/> class.
        /// </summary>
        public RemoteTelemetryEndpoint(AppInformation appInformation, ICytaLin logger, string host, string token)
        {
            // Only the app information and the host are checked; the token is stored as given.
            Guard.ValidateAppInformation(appInformation);
            Guard.ThrowIfNullOrWhitespace(host, nameof(host));

            _appInformation = appInformation;
            _logger = logger;
            _host = host;
            _token = token;
        }

        /// <inheritdoc />
        public Task<RemoteEndpointResponse> RequestAsync(RemoteEndpointRequest request, RemoteRequestType remoteRequestType, CancellationToken cancellationToken)
        {
            // The cancellation token only stops the task if it is cancelled before it starts; a
            // running Request does not observe it.
            return Task.Run(() => Request(request, remoteRequestType), cancellationToken);
        }

        /// <inheritdoc />
        public RemoteEndpointResponse Request(RemoteEndpointRequest request, RemoteRequestType remoteRequestType)
        {
            Guard.ThrowIfNull(request, nameof(request));

            Method method;
            switch (remoteRequestType)
            {
                case RemoteRequestType.Post:
                    method = Method.POST;
                    break;
                case RemoteRequestType.Get:
                    method = Method.GET;
                    break;
                default:
                    // Any request type other than Post or Get fails here, before a client or
                    // request is built.
                    throw new Exception("Unknown method");
            }

            // Nothing is shared between calls, so each request gets its own client.
            var client = new RestClient(_host);
            var restRequest = new RestRequest(request.Route, method);
            restRequest.AddParameter("access_token", _token, ParameterType.QueryString);
            restRequest.AddHeader("x-abs-abcore-version", AlbeLix.AbCoreInfo.VersionFormatted);
            restRequest.AddHeader("x-abs-abcore-type", "dotnet");
            restRequest.AddHeader("x-abs-useragent", AlbeLix.Helper.UserAgentHelper.CreateUserAgentHeaderValue(_appInformation));

            if (request.Values != null)
            {
                foreach (var value in request.Values)
                {
                    restRequest.AddParameter(value.Key, value.Value, ParameterType.QueryString);
                }
            }

            // A body given with a GET request is left out of the request.
            if (method == Method.POST && request.Body != null)
            {
                // With ParameterType.RequestBody, RestSharp takes the parameter name as the
                // content type, so the body goes out as application/json.
                restRequest.AddParameter("application/json", request.Body, ParameterType.RequestBody);
            }

            IRestResponse output = client.Execute(restRequest);
            // No answer at all (host unreachable) comes back as status 0 with the error kept here.
            if (output.ErrorException != null) _logger?.Error("Telemetry request failed: " + output.ErrorMessage);
            // Meta is always empty. A status code of 0 is what RemoteTelemetryService maps to
            // LocalException.
            return new RemoteEndpointResponse((int)output.StatusCode, string.Empty, output.Content, output.Headers);
        }
    }
}
