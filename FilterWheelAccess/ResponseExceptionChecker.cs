/*
 * Turns a RestSharp response into an exception when the request failed. A transport error recorded
 * on the response is rethrown first. After that, a fixed set of HTTP error codes each becomes an
 * Exception whose message names the status. Success codes, redirects, the other 4xx and 5xx codes
 * listed at the end of the switch, and any code not named in it return without throwing.
 */
using RestSharp;
using System;
using System.Net;

namespace FilterWheelAccess
{
	static class ResponseExceptionChecker
	{
		internal static void Check(IRestResponse response)
		{
			// The transport error takes precedence over the status code: if both are present, the
			// caller sees the recorded exception rather than a status message.
			if (response.ErrorException != null)
			{
				throw response.ErrorException;
			}

			switch (response.StatusCode)
			{
				case HttpStatusCode.Continue:
				case HttpStatusCode.SwitchingProtocols:
				case HttpStatusCode.OK:
				case HttpStatusCode.Created:
				case HttpStatusCode.Accepted:
				case HttpStatusCode.NonAuthoritativeInformation:
				case HttpStatusCode.NoContent:
				case HttpStatusCode.ResetContent:
				case HttpStatusCode.PartialContent:
					// do nothing
					break;

				// For example, a 404 response reaches NotFound and throws an Exception with the
				// message "NotFound"; only the 500 message is spelled with spaces, as "Internal
				// Server Error".
				case HttpStatusCode.BadRequest:
					throw new Exception("BadRequest");
				case HttpStatusCode.Unauthorized:
					throw new Exception("Unauthorized");
				case HttpStatusCode.Forbidden:
					throw new Exception("Forbidden");
				case HttpStatusCode.NotFound:
					throw new Exception("NotFound");
				case HttpStatusCode.MethodNotAllowed:
					throw new Exception("MethodNotAllowed");
				case HttpStatusCode.NotAcceptable:
					throw new Exception("NotAcceptable");
				case HttpStatusCode.RequestTimeout:
					throw new Exception("RequestTimeout");
				case HttpStatusCode.PreconditionFailed:
					throw new Exception("PreconditionFailed");
				case HttpStatusCode.RequestEntityTooLarge:
					throw new Exception("RequestEntityTooLarge");
				case HttpStatusCode.ExpectationFailed:
					throw new Exception("ExpectationFailed");
				case HttpStatusCode.InternalServerError:
					throw new Exception("Internal Server Error");
				case HttpStatusCode.NotImplemented:
					throw new Exception("NotImplemented");
				case HttpStatusCode.ServiceUnavailable:
					throw new Exception("ServiceUnavailable");


				// These codes fall through like any unlisted code, so a 409 Conflict or a 502
				// BadGateway response returns normally from Check.
				case HttpStatusCode.MultipleChoices:
				case HttpStatusCode.MovedPermanently:
				case HttpStatusCode.Found:
				case HttpStatusCode.SeeOther:
				case HttpStatusCode.NotModified:
				case HttpStatusCode.UseProxy:
				case HttpStatusCode.Unused:
				case HttpStatusCode.TemporaryRedirect:
				case HttpStatusCode.PaymentRequired:
				case HttpStatusCode.ProxyAuthenticationRequired:
				case HttpStatusCode.Conflict:
				case HttpStatusCode.Gone:
				case HttpStatusCode.LengthRequired:
				case HttpStatusCode.RequestUriTooLong:
				case HttpStatusCode.UnsupportedMediaType:
				case HttpStatusCode.RequestedRangeNotSatisfiable:
				case HttpStatusCode.BadGateway:
				case HttpStatusCode.GatewayTimeout:
				case HttpStatusCode.HttpVersionNotSupported:
				default:
					// do nothing
					break;
			}
		}
	}
}
