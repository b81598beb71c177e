namespace DrabeRex.Model.Telemetry.Local.Models
{
    using DrabeRex.Model.Telemetry.Remote.Enums;
    using RestSharp;
    using System.Collections.Generic;

    /// <summary>
    /// LocalEndpointResponse
    /// </summary>
    public class LocalEndpointResponse
    {
        /// <summary>
        /// Gets the response code.
        /// </summary>
        /// <value>
        /// The response code.
        /// </value>
        public int ResponseCode { get; private set; }

        /// <summary>
        /// Gets the meta.
        /// </summary>
        /// <value>
        /// The meta.
        /// </value>
        public string Meta { get; private set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public string Data { get; private set; }

        /// <summary>
        /// Gets the headers.
        /// </summary>
        /// <value>
        /// The headers.
        /// </value>
        public IList<Parameter> Headers { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalEndpointResponse"/> class.
        /// </summary>
        /// <param name="responseCode">The response code.</param>
        /// <param name="meta">The meta.</param>
        /// <param name="data">The data.</param>
        /// <param name="headers">The headers.</param>
        public LocalEndpointResponse(int responseCode, string meta, string data, IList<Parameter> headers)
        {
            // Values are stored as received; no checks are made on the code or on headers being
            // null.
            ResponseCode = responseCode;
            Meta = meta;
            Data = data;
            Headers = headers;
        }
    }
}
