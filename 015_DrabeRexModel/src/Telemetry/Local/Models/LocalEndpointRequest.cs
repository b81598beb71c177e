namespace DrabeRex.Model.Telemetry.Local.Models
{
    using DrabeRex.Model.Helper;
    using System.Collections.Generic;
    using System.Linq;
    
    /// <summary>
    /// A class containing the local endpoint request configuration.
    /// </summary>
    public class LocalEndpointRequest
    {
        /// <summary>
        /// Gets or sets the route.
        /// </summary>
        /// <value>
        /// The route.
        /// </value>
        public string Route { get; }
        
        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        /// <value>
        /// The access token.
        /// </value>
        public string AccessToken { get; }

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        public Dictionary<string, string> Values { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalEndpointRequest"/> class.
        /// </summary>
        /// <param name="route">The route.</param>
        /// <param name="values">The values.</param>
        /// <param name="accessToken">The access token.</param>
        public LocalEndpointRequest(string route, Dictionary<string, string> values, string accessToken = null)
        {
            // Values is stored by reference, so later changes to the caller's dictionary show
            // through this request.
            Route = route;
            Values = values;
            AccessToken = accessToken;
        }

        /// <summary>
        /// Checks if <paramref name="obj" /> is equal to this object.
        /// </summary>
        /// <param name="obj">Object to check.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality compares only route and values; the access token is ignored.
            var request = obj as LocalEndpointRequest;
            if (request == null) return false;
            
            bool valuesEquals;
            // Values match when both have the same key set and equal strings per key, regardless
            // of insertion order.
            if (Values != null && request.Values != null)
            {
                // Both not null: check for equals
                valuesEquals = Values.Keys.Count == request.Values.Keys.Count && 
                    Values.Keys.All(k => request.Values.ContainsKey(k) && string.Equals(Values[k], request.Values[k]));
            }
            else
            {
                // One of the two is null: result depends on reference equality
                valuesEquals = Values == null && request.Values == null;
            }

            bool routeEquals = string.Equals(Route, request.Route);

            return valuesEquals && routeEquals;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
        {
            // Hash uses 13 as seed and multiplies by 7 per present member; whitespace-only strings
            // are skipped as if absent.
            var hash = 13;
            if (!string.IsNullOrWhiteSpace(Route)) hash = (hash * 7) + Route.GetHashCode();
            // The access token is left out, matching Equals; values are hashed by content,
            // independent of insertion order.
            if (Values != null) hash = (hash * 7) + Values.Aggregate(0, (h, kv) => h ^ ((kv.Key.GetHashCode() * 31) + (kv.Value?.GetHashCode() ?? 0)));

            return hash;
        }
    }
}
