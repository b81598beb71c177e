namespace PrinoTia.Model.Registration.Remote.Models
{
    /// <summary>
    /// Information contained in the server's response.
    /// </summary>
    public class RemoteEndpointResponse
    {
        /// <summary>
        /// The http response code of the server's response.
        /// </summary>
        public int ResponseCode { get; private set; }
        /// <summary>
        /// The meta data of the server's response.
        /// </summary>
        public string Meta { get; private set; }
        /// <summary>
        /// The data of the server's response.
        /// </summary>
        public string Data { get; private set; }

        /// <summary>
        /// Constructor (parameterized).
        /// </summary>
        /// <param name="responseCode"> The http response code of the server's response as<see cref="int"/>.</param>
        /// <param name="meta">The meta data of the server's response as <see cref="string"/>.</param>
        /// <param name="data">The data of the server's response as <see cref="string"/>.</param>
        public RemoteEndpointResponse(int responseCode, string meta, string data)
        {
            // Meta and Data stay raw JSON strings. The service deserializes them only for the
            // status codes it handles, and either may be null or empty.
            ResponseCode = responseCode;
            Meta = meta;
            Data = data;
        }
    }
}
