/*
 * Immutable result of a remote endpoint call: status code, the raw meta and data strings, and the
 * RestSharp header parameters, all fixed at construction.
 */
using RestSharp;
using System.Collections.Generic;

namespace EltaNo.Model.Remote.Models
{
	public class RemoteEndpointResponse
	{
		public int ResponseCode
		{
			get;
			private set;
		}

		public string Meta
		{
			get;
			private set;
		}

		public string Data
		{
			get;
			private set;
		}

		public IList<Parameter> Headers
		{
			get;
			private set;
		}


		public RemoteEndpointResponse(int responseCode, string meta, string data, IList<Parameter> headers)
		{
			ResponseCode = responseCode;
			Meta = meta;
			Data = data;
			Headers = headers;
		}
	}
}
