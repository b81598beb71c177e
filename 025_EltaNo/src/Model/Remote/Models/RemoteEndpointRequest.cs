/*
 * Route plus string key-value pairs for a remote call; Equals compares route and pairs by value,
 * and GetHashCode stays consistent with it.
 */
using System.Linq;
using System.Collections.Generic;

namespace EltaNo.Model.Remote.Models
{
	public class RemoteEndpointRequest
	{
		public string Route
		{
			get;
			private set;
		}

		public string AccessToken
		{
			get;
			private set;
		}

		public Dictionary<string, string> Values
		{
			get;
			private set;
		}

		public RemoteEndpointRequest(string route, Dictionary<string, string> values)
		{
			Route = route;
			Values = values;
		}

		/// <summary>
		/// Matches when routes are equal and both Values are null, or both hold the same keys with
		/// equal strings; a key-count mismatch fails before any lookup.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as RemoteEndpointRequest;
			if (other == null)
			{
				return false;
			}

			bool dictValueEquals = false;
			if (Values != null && other.Values != null)
			{
				dictValueEquals = Values.Keys.Count == other.Values.Keys.Count && Values.Keys.All(k => other.Values.ContainsKey(k) && string.Equals(Values[k], other.Values[k]));
			}
			else
			{
				dictValueEquals = Values == null && other.Values == null;
			}

			var routeEquals = string.Equals(Route, other.Route);
			return dictValueEquals && routeEquals;
		}

		/// <summary>
		/// Values add only their count, which Equals also requires to match; with no Route or
		/// AccessToken and two values the hash is 13 * 7 + 2 = 93.
		/// </summary>
		public override int GetHashCode()
		{
			var hash = 13;	// just a random default number which is weird enough to reduce possibilities of identical codes with actual data
			if (!string.IsNullOrWhiteSpace(Route))
			{
				hash = (hash * 7) + Route.GetHashCode();
			}
			if (!string.IsNullOrWhiteSpace(AccessToken))
			{
				hash = (hash * 7) + AccessToken.GetHashCode();
			}
			if (Values != null)
			{
				hash = (hash * 7) + Values.Count;
			}

			return hash;
		}
	}
}
