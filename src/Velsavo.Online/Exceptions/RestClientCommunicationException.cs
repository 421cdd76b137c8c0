/*
 * Exception for an HTTP call that failed before a full response arrived, so the status code and
 * reason phrase may be absent. The message is built once in CreateMessage, and the details stay
 * available as properties through IHttpFailureExceptionDetails.
 */
using System;
using System.Net.Http;

namespace Velsavo.Online.Exceptions
{
    public class RestClientCommunicationException : Exception, IHttpFailureExceptionDetails
    {
        public Uri RequestUri { get; private set; }
        public HttpMethod Method { get; private set; }
        public System.Net.HttpStatusCode? StatusCode { get; private set; }
        /// <summary>
        /// Null whenever StatusCode is null; otherwise the numeric code, e.g. 503 for
        /// ServiceUnavailable.
        /// </summary>
        public int? StatusCodeNumber => StatusCode.HasValue ? (int?)StatusCode.Value : null;
        public string ReasonPhrase { get; private set; }
        /// <summary>
        /// Both bodies start as empty strings and can only be filled in from inside this assembly
        /// after construction.
        /// </summary>
        public string RequestBody { get; internal set; } = string.Empty;
        public string ResponseBody { get; internal set; } = string.Empty;

        public RestClientCommunicationException(Uri requestUri, HttpMethod method, System.Net.HttpStatusCode? statusCode, string reasonPhrase, Exception innerException)
            : base(CreateMessage(requestUri, method, statusCode, reasonPhrase), innerException)
        {
            RequestUri = requestUri;
            Method = method;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        private static string CreateMessage(Uri requestUri, HttpMethod method, System.Net.HttpStatusCode? statusCode, string reasonPhrase)
        {
            // Empty parts are dropped. With no status and a blank reason the message ends at
            // "...failed before a complete response was received.", while a 502 status appends "
            // Status: 502 BadGateway."
            string status = statusCode.HasValue ? $" Status: {(int)statusCode.Value} {statusCode.Value}." : string.Empty;
            string reason = string.IsNullOrWhiteSpace(reasonPhrase) ? string.Empty : $" Reason: {reasonPhrase}.";
            return $"HTTP {method} request to {requestUri} failed before a complete response was received.{status}{reason}";
        }
    }
}
