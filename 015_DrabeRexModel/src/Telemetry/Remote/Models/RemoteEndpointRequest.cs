namespace DrabeRex.Model.Telemetry.Remote.Models
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One call to the remote telemetry service: a route, query values and an optional JSON body.
    /// </summary>
    public class RemoteEndpointRequest
    {
        /// <summary>
        /// Gets the route.
        /// </summary>
        public string Route { get; private set; }

        /// <summary>
        /// Gets the values, sent as query parameters.
        /// </summary>
        public Dictionary<string, string> Values { get; private set; }

        /// <summary>
        /// Gets the JSON body of a POST request.
        /// </summary>
        public string Body { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteEndpointRequest"/> class.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <param name="values">The values.</param>
        /// <param name="body">The JSON body.</param>
        public RemoteEndpointRequest(string route, Dictionary<string, string> values, string body = null)
        {
            Route = route;
            Values = values;
            Body = body;
        }

        /// <summary>
        /// Equal when route, body and the values (in any order) are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as RemoteEndpointRequest;
            if (other == null) return false;

            bool valuesEquals = Values != null && other.Values != null
                ? Values.Count == other.Values.Count && Values.Keys.All(k => other.Values.ContainsKey(k) && string.Equals(Values[k], other.Values[k]))
                : Values == null && other.Values == null;

            return valuesEquals && string.Equals(Route, other.Route) && string.Equals(Body, other.Body);
        }

        /// <summary>
        /// Only the entry count of Values goes into the hash, so equal requests get equal codes.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 13;
            if (!string.IsNullOrWhiteSpace(Route)) hash = (hash * 7) + Route.GetHashCode();
            if (!string.IsNullOrWhiteSpace(Body)) hash = (hash * 7) + Body.GetHashCode();
            if (Values != null) hash = (hash * 7) + Values.Count;
            return hash;
        }
    }
}
