using Newtonsoft.Json.Linq;
using PrinoTia.Model.Registration.Remote.Models;
using RestSharp;
using System;
using System.Net;

namespace PrinoTia.Model.Registration.Remote
{
    /// <summary>
    /// This class is able to parse a responding http request with json content.
    /// </summary>
    public class RemoteResponseParser
    {
        /// <summary>
        /// This method handles a IRestResponse with json content in its content and/or metadata properties.
        /// </summary>
        /// <param name="rawRestResponse">The raw respond of a restsharp request</param>
        /// <returns>The wanted information out of the rawRestResponse.</returns>
        public RemoteEndpointResponse Parse(IRestResponse rawRestResponse)
        {
            var metaData = string.Empty;
            var data = string.Empty;
            var content = string.Empty;
            var statuscode = HttpStatusCode.Unused;

            if (rawRestResponse == null)
            {
                // A missing response is reported as status 500 with empty meta and data.
                return new RemoteEndpointResponse(Convert.ToInt32(HttpStatusCode.InternalServerError), metaData, data);
            }

            content = rawRestResponse.Content;
            statuscode = rawRestResponse.StatusCode;

            try
            {
                // Content that isn't a JSON object, or is missing, throws and ends up as empty
                // meta and data in the catch block.
                dynamic restObj = JObject.Parse(rawRestResponse.Content);
                var resultAsMeta = restObj.meta;
                var resultAsData = restObj.data;

                // A missing "meta" or "data" member serialises as "null", not as an empty string.
                metaData = Newtonsoft.Json.JsonConvert.SerializeObject(resultAsMeta);
                data = Newtonsoft.Json.JsonConvert.SerializeObject(resultAsData);
            }
            catch
            {
                metaData = string.Empty;
                data = string.Empty;
            }

            // Empty JSON forms are turned into empty strings, so callers only need to check for an
            // empty string.
            if (string.Equals(metaData, "{[]}") || string.Equals(metaData, "[]"))
                metaData = string.Empty;

            if (string.Equals(data, "{[]}") || string.Equals(data, "[]"))
                data = string.Empty;

            // The HTTP status code is passed on even when the body couldn't be parsed.
            var response = new RemoteEndpointResponse(Convert.ToInt32(statuscode), metaData, data);

            return response;
        }
    }
}
