namespace DrabeRex.Model.Telemetry.Remote.Models
{
    using RestSharp;
    using System.Collections.Generic;

    /// <summary>
    /// Raw server reply: the status code, the content and the response headers.
    /// </summary>
    public class RemoteEndpointResponse
    {
        /// <summary>
        /// Gets the response code.
        /// </summary>
        public int ResponseCode { get; private set; }

        /// <summary>
        /// Gets the meta.
        /// </summary>
        public string Meta { get; private set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        public string Data { get; private set; }

        /// <summary>
        /// Gets the headers.
        /// </summary>
        public IList<Parameter> Headers { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteEndpointResponse"/> class.
        /// </summary>
        public RemoteEndpointResponse(int responseCode, string meta, string data, IList<Parameter> headers)
        {
            ResponseCode = responseCode;
            Meta = meta;
            Data = data;
            Headers = headers;
        }
    }
}
