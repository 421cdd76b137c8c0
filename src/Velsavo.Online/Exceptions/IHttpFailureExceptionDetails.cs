/*
 * Request and response details of a failed HTTP call; the status fields are nullable, so a failure
 * may carry no status.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Velsavo.Online.Exceptions
{
    public interface IHttpFailureExceptionDetails
    {
        Uri RequestUri { get; }
        HttpMethod Method { get; }
        HttpStatusCode? StatusCode { get; }
        int? StatusCodeNumber { get; }
        string ReasonPhrase { get; }
        string RequestBody { get; }
        string ResponseBody { get; }
    }
}
