/*
 * Sends GET requests to the configured host, with the token as a query parameter and version, type
 * and user-agent headers. It turns the JSON body's "meta" and "data" members into serialized
 * strings. These are returned with the numeric status code and headers. RequestAsync runs the
 * blocking Request on the thread pool.
 */
using AlbeLix.Models;
using EltaNo.Model.Remote.Interfaces;
using EltaNo.Model.Remote.Models;
using RestSharp;
using System.Threading;
using System.Threading.Tasks;

namespace EltaNo.Model.Remote
{
    public class RemoteUpdateEndpoint : IRemoteUpdateEndpoint
    {
        private readonly AppInformation _appInformation;
        private readonly CytaLin.Commons.Interfaces.ICytaLin _logger;
        private readonly string _host;
        private readonly string _token;

        public RemoteUpdateEndpoint(AppInformation appInformation, CytaLin.Commons.Interfaces.ICytaLin logger, string host, string token)
        {
            _appInformation = appInformation;
            _logger = logger;
            _host = host;
            _token = token;
        }

        public Task<RemoteEndpointResponse> RequestAsync(RemoteEndpointRequest request, CancellationToken cancellationToken)
        {
            // The token only stops the task from starting; once Request runs it is not cancelled.
            return Task.Run(() => Request(request), cancellationToken);
        }

        /// <summary>
        /// A new RestClient is built per call; Values use GetOrPost, which for a GET become
        /// query-string parameters.
        /// </summary>
        public RemoteEndpointResponse Request(RemoteEndpointRequest request)
        {
            RestSharp.Method method = Method.GET;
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
                    restRequest.AddParameter(value.Key, value.Value, ParameterType.GetOrPost);
                }
            }

            IRestResponse output = client.Execute(restRequest);
            return PrepareResponse(output);
        }

        /// <summary>
        /// An empty or whitespace body gives two empty strings; a non-JSON body makes JObject.Parse
        /// throw.
        /// </summary>
        private static RemoteEndpointResponse PrepareResponse(IRestResponse restResponse)
        {
            string output = string.Empty;
            string depricatedOutput = string.Empty;

            if (!string.IsNullOrWhiteSpace(restResponse.Content))
            {
                dynamic result = Newtonsoft.Json.Linq.JObject.Parse(restResponse.Content);
                dynamic root = result.meta;
                dynamic data = result.data;

                // A missing "meta" or "data" member reads as null and serializes as "null", not as
                // an empty string.
                output = Newtonsoft.Json.JsonConvert.SerializeObject(root);
                depricatedOutput = Newtonsoft.Json.JsonConvert.SerializeObject(data);

                // An empty array such as "meta": [] serializes as "[]" and is turned into an empty
                // string.
                if (string.Equals(output, "{[]}") || string.Equals(output, "[]")) output = string.Empty;
                if (string.Equals(depricatedOutput, "{[]}") || string.Equals(depricatedOutput, "[]")) depricatedOutput = string.Empty;
            }

            // StatusCode is cast to its number, for example 200 for OK.
            return new RemoteEndpointResponse((int)restResponse.StatusCode, output, depricatedOutput, restResponse.Headers);
        }
    }
}
