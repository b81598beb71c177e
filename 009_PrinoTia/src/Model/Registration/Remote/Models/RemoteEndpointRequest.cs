namespace PrinoTia.Model.Registration.Remote.Models
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Wraps the information a caller has to provide to the <see cref="Interfaces.IRemoteRegistrationEndpoint"/>.
    /// </summary>
    public class RemoteEndpointRequest
    {
        /// <summary>
        /// The route for the request.
        /// </summary>
        public string Route { get; private set; }

        /// <summary>
        /// The access token for the request.
        /// </summary>
        public string AccessToken { get; private set; }

        /// <summary>
        /// The values to post.
        /// </summary>
        public Dictionary<string, string> Values { get; private set; }

        /// <summary>
        /// Additional headers which shall be added when posting the request.
        /// </summary>
        public Dictionary<string, string> AdditionalHeaders { get; private set; }

        /// <summary>
        /// Constructor (parameterized).
        /// </summary>
        /// <param name="route">String with route for the request.</param>
        /// <param name="values">A dictionary which contains the values to post.</param>
        /// <param name="accessToken">String which represents the accesstoken for the request.</param>
        /// <param name="additionalHeaders">Additional headers as key value pair</param>
        public RemoteEndpointRequest(string route, Dictionary<string, string> values, string accessToken = null, Dictionary<string, string> additionalHeaders = null)
        {
            AdditionalHeaders = additionalHeaders;
            Route = route;
            Values = values;
            AccessToken = accessToken;
        }

        /// <summary>
        /// (overloaded) performs equals evaluation.
        /// </summary>
        /// <param name="obj">Object which is compared to.</param>
        /// <returns>True if route and values are equal, otherwiese false.</returns>
        public override bool Equals(object obj)
        {
            // Equality covers Route and Values only. AccessToken and AdditionalHeaders do not take
            // part.
            RemoteEndpointRequest other = obj as RemoteEndpointRequest;
            if (other == null)
                return false;

            bool equalValues = false;
            if (Values != null && other.Values != null)
            {
                // Both dictionaries must have the same key count, and each key must map to an
                // equal string. Order does not matter, so {a:1, b:2} equals {b:2, a:1}.
                equalValues = Values.Keys.Count == other.Values.Keys.Count
                    && Values.Keys.All(k => other.Values.ContainsKey(k)
                    && string.Equals(Values[k], other.Values[k]));
            }
            else
            {
                // Null equals only null. An empty dictionary is not equal to a null one.
                equalValues = Values == null && other.Values == null;
            }

            bool equalRoutes = string.Equals(Route, other.Route);
            // The non-short-circuit & evaluates both flags. Neither has side effects, so the
            // result is the same as with &&.
            return equalValues & equalRoutes;
        }

        /// <summary>
        /// (overloaded) combines the values Route and Values to produce a hashcode.
        /// </summary>
        /// <returns>The calculated hashcode.</returns>
        public override int GetHashCode()
        {
            // Starts from 13, then for each present part multiplies by 7 and adds that part's
            // hash. Overflow wraps around in the default unchecked context.
            int hash = 13;
            if (!string.IsNullOrWhiteSpace(Route))
                hash = (hash * 7) + Route.GetHashCode();
            if (Values != null)
                hash = (hash * 7) + Values.Aggregate(0, (h, kv) => h ^ ((kv.Key.GetHashCode() * 31) + (kv.Value?.GetHashCode() ?? 0)));
            return hash;
        }
    }
}
