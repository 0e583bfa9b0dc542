/*
 * Sends JSON REST requests through RestSharp to a fixed local HTTP address, building a new client
 * with a 2000 ms timeout for every call. Each verb helper sets the method, JSON format and Accept
 * header on the caller's request, executes it, and passes the response to
 * ResponseExceptionChecker.Check before reading it, so any exception from that check reaches the
 * caller unchanged. Get returns Json.NET's untyped parse, which callers read through dynamic. Post
 * and Delete return the body deserialized into T.
 */
using System;
using RestSharp;
using Newtonsoft.Json;

namespace FilterWheelAccess
{
	class APIAccess
	{
		internal static class Access
		{
			/// <summary>
			/// For a JSON object the result's fields are read dynamically, as SGPFilterWheel does
			/// with Success, Position and State.
			/// </summary>
			internal static object Get(RestRequest request)
			{
				RestClient api = Build();

				request.Method = Method.GET;
				request.RequestFormat = DataFormat.Json;
				request.AddHeader("Accept", "application/json");

				IRestResponse response = api.Execute(request);
				try { ResponseExceptionChecker.Check(response); }
				catch { throw; }
				return JsonConvert.DeserializeObject(response.Content);
			}

			internal static void Put<T>(RestRequest request, T objectToPut)
			{
				RestClient api = Build();

				request.Method = Method.PUT;
				request.RequestFormat = DataFormat.Json;
				request.AddHeader("Accept", "application/json");
				request.AddJsonBody(objectToPut);

				IRestResponse response = api.Execute(request);
				try { ResponseExceptionChecker.Check(response); }
				catch { throw; }
			}

			internal static T Post<T>(RestRequest request, T objectToPost)
				   where T : new()
			{
				RestClient api = Build();

				request.Method = Method.POST;
				request.RequestFormat = DataFormat.Json;
				request.AddHeader("Accept", "application/json");
				request.AddJsonBody(objectToPost);

				IRestResponse<T> response = api.Execute<T>(request);
				try { ResponseExceptionChecker.Check(response); }
				catch { throw; }
				return response.Data;
			}

			internal static T Delete<T>(RestRequest request)
				   where T : new()
			{
				RestClient api = Build();

				request.Method = Method.DELETE;
				request.RequestFormat = DataFormat.Json;
				request.AddHeader("Accept", "application/json");

				IRestResponse<T> response = api.Execute<T>(request);
				try { ResponseExceptionChecker.Check(response); }
				catch { throw; }
				return response.Data;
			}

			private static RestClient Build()
			{
				RestClient apiClient = new RestClient(BuildAPIAddress())
				{
					Timeout = 2000  //timeout in ms
				};
				return apiClient;
			}

			/// <summary>
			/// The address is fixed in code. It is accepted only if it parses as an absolute http
			/// or https URI; otherwise a plain Exception is thrown.
			/// </summary>
			private static Uri BuildAPIAddress()
			{
				string hostname = "localhost";
				int port = 59590;

				var uri = "http://" + hostname + ":" + port + "/";

				if (Uri.TryCreate(uri, UriKind.Absolute, out var parsedUri)
					&& (parsedUri.Scheme == Uri.UriSchemeHttp || parsedUri.Scheme == Uri.UriSchemeHttps))
					return parsedUri;

				throw new Exception(uri + " is not a valid Uri");
			}
		}

	}
}
