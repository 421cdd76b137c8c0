/*
 * Wraps a RestClientRequestException or RestClientCommunicationException together with an optional
 * service error code, message and details. The HTTP details are not copied; they are read through
 * the wrapped exception's IHttpFailureExceptionDetails, and that same exception becomes the
 * InnerException. The message prefers the service text and falls back to a generic description of
 * the failed request.
 */
using System;
using System.Net;
using System.Net.Http;
using Velsavo.Online.Connections;

namespace Velsavo.Online.Exceptions
{
    public class VelsavoOnlineRequestException : Exception, IHttpFailureExceptionDetails
    {
        private readonly IHttpFailureExceptionDetails _requestDetails;
        /// <summary>
        /// Returns 0 when the wrapped failure has no status, as for a communication failure without
        /// a response; RequestStatusCode keeps the null instead.
        /// </summary>
        public int StatusCode => RequestStatusCode.GetValueOrDefault();
        public int? RequestStatusCode => _requestDetails.StatusCodeNumber;
        public string RequestUri => _requestDetails.RequestUri?.ToString();
        public string Method => _requestDetails.Method?.ToString();
        public string ReasonPhrase => _requestDetails.ReasonPhrase;
        public string RequestBody => _requestDetails.RequestBody;
        public string ResponseBody => _requestDetails.ResponseBody;
        /// <summary>
        /// These explicit members pass the typed values through, while the public members above
        /// turn RequestUri and Method into strings.
        /// </summary>
        Uri IHttpFailureExceptionDetails.RequestUri => _requestDetails.RequestUri;
        HttpMethod IHttpFailureExceptionDetails.Method => _requestDetails.Method;
        HttpStatusCode? IHttpFailureExceptionDetails.StatusCode => _requestDetails.StatusCode;
        int? IHttpFailureExceptionDetails.StatusCodeNumber => _requestDetails.StatusCodeNumber;
        public string ServiceErrorCode { get; private set; }
        public string ServiceMessage { get; private set; }
        public string ServiceDetails { get; private set; }

        /// <summary>
        /// The two public constructors accept only the two exception types that implement
        /// IHttpFailureExceptionDetails, so the cast in the private constructor succeeds for any
        /// non-null input.
        /// </summary>
        public VelsavoOnlineRequestException(RestClientRequestException requestException, string serviceErrorCode = null, string serviceMessage = null, string serviceDetails = null)
            : this((Exception)requestException, serviceErrorCode, serviceMessage, serviceDetails)
        { }

        public VelsavoOnlineRequestException(RestClientCommunicationException requestException, string serviceErrorCode = null, string serviceMessage = null, string serviceDetails = null)
            : this((Exception)requestException, serviceErrorCode, serviceMessage, serviceDetails)
        { }
        private VelsavoOnlineRequestException(Exception requestException, string serviceErrorCode, string serviceMessage, string serviceDetails)
            : base(CreateMessage((IHttpFailureExceptionDetails)requestException, serviceErrorCode, serviceMessage, serviceDetails), requestException)
        {
            _requestDetails = (IHttpFailureExceptionDetails)requestException;
            ServiceErrorCode = serviceErrorCode;
            ServiceMessage = serviceMessage;
            ServiceDetails = serviceDetails;
        }

        /// <summary>
        /// Example: code "E42", message " Invalid serial " and null details give "E42 Invalid
        /// serial". With only a message, the leading space is removed by the final Trim.
        /// </summary>
        private static string CreateMessage(IHttpFailureExceptionDetails requestDetails, string serviceErrorCode, string serviceMessage, string serviceDetails)
        {
            string message = serviceErrorCode ?? "";

            if (!string.IsNullOrWhiteSpace(serviceMessage))
                message += " " + serviceMessage.Trim();

            if (!string.IsNullOrWhiteSpace(serviceDetails))
                message += Environment.NewLine + serviceDetails.Trim();

            // The generic text applies only when code, message and details are all blank, e.g.
            // "Online GET request to <uri> failed with status 404 NotFound.", where the reason
            // text comes from the wrapped exception.
            if (!string.IsNullOrWhiteSpace(message))
                return message.Trim();

            string statusText = requestDetails.StatusCodeNumber.HasValue
                ? $" with status {requestDetails.StatusCodeNumber.Value} {requestDetails.ReasonPhrase}"
                : string.Empty;

            // Without a status number, the " with status" part is left out entirely.
            return $"Online {requestDetails.Method} request to {requestDetails.RequestUri} failed{statusText}.";
        }
    }
}
