/*
 * Exception for an HTTP call that got a complete response with a failing status. The message comes
 * from a localized resource format filled with "METHOD uri", the numeric code, the enum name and
 * the raw reason phrase.
 */
using System;
using System.Net;
using System.Net.Http;
using Velsavo.Online.Resources;

namespace Velsavo.Online.Exceptions
{
    public class RestClientRequestException : Exception, IHttpFailureExceptionDetails
    {
        public Uri RequestUri { get; private set; }
        public HttpMethod Method { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public int StatusCodeNumber => (int)StatusCode;
        /// <summary>
        /// These explicit implementations expose the non-nullable status through the interface's
        /// nullable members, so wrappers can treat both request exception types alike.
        /// </summary>
        HttpStatusCode? IHttpFailureExceptionDetails.StatusCode => StatusCode;
        int? IHttpFailureExceptionDetails.StatusCodeNumber => StatusCodeNumber;
        public string ReasonPhrase { get; private set; }
        public string RequestBody { get; internal set; } = string.Empty;
        public string ResponseBody { get; internal set; } = string.Empty;

        public RestClientRequestException(Uri requestUri, HttpMethod method, HttpStatusCode statusCode, string reasonPhrase = null)
            : base(string.Format(Resources.Online.MethodRequestToUriFailedWithStatusCode, method + " " + requestUri, (int)statusCode, statusCode, reasonPhrase))
        {
            RequestUri = requestUri;
            Method = method;
            StatusCode = statusCode;
            // A blank reason falls back to the enum name, e.g. "NotFound" for 404. The message
            // built above still received the original blank or null value.
            ReasonPhrase = string.IsNullOrWhiteSpace(reasonPhrase) ? statusCode.ToString() : reasonPhrase;
        }

        private static string FormatStatus(HttpStatusCode statusCode, string reasonPhrase)
        {
            return $"{(int)statusCode} {statusCode}";
        }
    }
}
