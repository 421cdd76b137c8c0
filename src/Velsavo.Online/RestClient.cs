/*
 * Sends JSON requests over HTTP and returns the response body as text. Every Get, Post, Put and
 * Delete overload ends in Request, using BaseUri itself, BaseUri with a service path added by
 * BuildServiceUri, or a full URI. One HttpClient with a cookie container serves the instance, so
 * cookies set by one response go out with later requests. Request adds the query string, headers
 * and body, races the send against a timeout, and turns failures into
 * RestClientCommunicationException or RestClientRequestException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Velsavo.Online.Exceptions;
using System.Collections.Generic;
using System.Security.Authentication;
using log4net;
using System.Resources;
using Velsavo.Online.Authorizations;

namespace Velsavo.Online
{
    public class RestClient
    {
        static readonly ILog Logger = LogManager.GetLogger(typeof(RestClient));
        readonly HttpClient HttpClient;
        static string HEADER_AUTHORIZATION = "Authorization";
        static string HEADER_CONTENT_TYPE = "Content-Type";
        static string HEADER_USER_AGENT = "User-Agent";

        public Uri BaseUri { get; private set; }
        /// <summary>
        /// Read on each request, so a new Authorization applies from the next call; null sends no
        /// Authorization header.
        /// </summary>
        public AbstractAuthorization Authorization { get; set; } = null;
        /// <summary>
        /// Sent as User-Agent on every request; null leaves the header out.
        /// </summary>
        public string UserAgent { get; set; } = "Velsavo Systems AB";

        public RestClient(Uri baseUri = null)
        {
            // Set only here; the overloads without a URI argument, and BuildServiceUri, all start
            // from it.
            this.BaseUri = baseUri;

            this.HttpClient = new HttpClient(new HttpClientHandler()
            {
                CookieContainer = new CookieContainer(),
            });
        }
        /// <summary>
        /// Waits for whichever finishes first, the task or a delay of that many milliseconds. If
        /// the task is still running it throws TimeoutException; otherwise it returns the task's
        /// result or rethrows its exception. Request catches the TimeoutException and wraps it.
        /// </summary>
        private static async Task<T> TimeoutAfter<T>(Task<T> task, int delay)
        {
            Logger.Debug("Running server task, timeout: " + delay);
            await Task.WhenAny(task, Task.Delay(delay));
            if (!task.IsCompleted)
                throw new TimeoutException("Timeout exception");

            return await task;
        }

        // The Http GET request interface

        public async Task<string> Get(List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            // Requests BaseUri itself, with no service path.
            return await this.Get(this.BaseUri, parameters, acceptInternalServerError, timeoutSeconds);
        }

        public async Task<string> Get(string service, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            // The service string is appended to BaseUri's path through BuildServiceUri.
            return await this.Get(this.BuildServiceUri(service), parameters, acceptInternalServerError, timeoutSeconds);
        }

        public async Task<string> Get(Uri requestUri, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            return await this.Request(requestUri, HttpMethod.Get, null, parameters, acceptInternalServerError, timeoutSeconds);
        }

        // The Http POST request interface

        public async Task<string> Post(string jsonReq, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            return await this.Post(this.BaseUri, jsonReq, parameters, acceptInternalServerError, timeoutSeconds);
        }

        /// <summary>
        /// Appends service to BaseUri's path, then posts through the Uri overload of Post.
        /// </summary>
        public async Task<string> PostAsync(string service, string jsonReq, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            return await this.Post(this.BuildServiceUri(service), jsonReq, parameters, acceptInternalServerError, timeoutSeconds);
        }

        public async Task<string> Post(Uri requestUri, string jsonReq, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            return await this.Request(requestUri, HttpMethod.Post, jsonReq, parameters, acceptInternalServerError, timeoutSeconds);
        }

        // The Http PUT request interface

        public async Task<string> Put(string jsonReq, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            return await this.Put(this.BaseUri, jsonReq, parameters, acceptInternalServerError, timeoutSeconds);
        }

        public async Task<string> Put(string service, string jsonReq, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            return await this.Put(this.BuildServiceUri(service), jsonReq, parameters, acceptInternalServerError, timeoutSeconds);
        }

        public async Task<string> Put(Uri requestUri, string jsonReq, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            return await this.Request(requestUri, HttpMethod.Put, jsonReq, parameters, acceptInternalServerError, timeoutSeconds);
        }

        // The Http DELETE request interface

        public async Task<string> Delete(List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            return await this.Delete(this.BaseUri, parameters, acceptInternalServerError, timeoutSeconds);
        }

        public async Task<string> Delete(string service, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            return await this.Delete(this.BuildServiceUri(service), parameters, acceptInternalServerError, timeoutSeconds);
        }

        public async Task<string> Delete(Uri requestUri, List<KeyValuePair<string, string>> parameters = null, bool acceptInternalServerError = false, int timeoutSeconds = 60)
        {
            return await this.Request(requestUri, HttpMethod.Delete, null, parameters, acceptInternalServerError, timeoutSeconds);
        }

        // The service URL helper

        private Uri BuildServiceUri(string service)
        {
            // Keeps BaseUri's scheme, host, port and query and replaces only the path.
            UriBuilder uriBuilder = new UriBuilder(this.BaseUri);
            uriBuilder.Path = CombinePaths(uriBuilder.Path, service);

            return uriBuilder.Uri;
        }

        private static string CombinePaths(string basePath, string service)
        {
            // Joins with exactly one slash: "/api/" and "/devices" give "/api/devices", a base of
            // "/" or empty gives "devices", and an empty service leaves the base path as it is.
            if (string.IsNullOrEmpty(service))
            {
                return basePath;
            }

            if (string.IsNullOrEmpty(basePath) || basePath == "/")
            {
                return service.TrimStart('/');
            }

            return basePath.TrimEnd('/') + "/" + service.TrimStart('/');
        }

        // The request implementation

        private async Task<string> Request(Uri requestUri, HttpMethod method, string jsonReq, List<KeyValuePair<string, string>> parameters, bool acceptInternalServerError, int timeoutSeconds)
        {
            Uri completeUri = requestUri;
            // Each key and value is escaped, and pairs are joined with '&'. A null value becomes
            // empty, so [("q","a b"),("n",null)] gives "q=a%20b&n=". Assigning Query replaces any
            // query already on requestUri.
            if (parameters != null && parameters.Count > 0)
            {
                string queryString = "";

                for (int paramIndex = 0; paramIndex < parameters.Count; paramIndex++)
                {
                    KeyValuePair<string, string> parameter = parameters[paramIndex];
                    queryString += Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value ?? string.Empty);

                    if (paramIndex + 1 < parameters.Count)
                    {
                        queryString += "&";
                    }
                }

                UriBuilder builder = new UriBuilder(completeUri);
                builder.Query = queryString;
                completeUri = builder.Uri;
            }

            Logger.Debug("Complete URI: " + completeUri?.ToString());

            // Create a new request message
            var request = new HttpRequestMessage(method, completeUri);

            // Add the Authorization header if we have one
            if (this.Authorization != null)
            {
                // TryAddWithoutValidation skips header format checks, so the value goes out
                // exactly as GetHeaderValue returns it, and it is asked for anew on each request.
                request.Headers.TryAddWithoutValidation(HEADER_AUTHORIZATION, this.Authorization.GetHeaderValue());
            }

            // Add a user agent (if specified)
            if (this.UserAgent != null)
            {
                request.Headers.TryAddWithoutValidation(HEADER_USER_AGENT, this.UserAgent);
            }

            // Any method but GET gets a body, an empty JSON string when jsonReq is null, so POST,
            // PUT and DELETE always send content.
            if (method != HttpMethod.Get)
            {
                // Add the content type
                request.Headers.TryAddWithoutValidation(HEADER_CONTENT_TYPE, "application/json; charset=utf-8");

                // Add content
                if (jsonReq != null)
                {
                    request.Content = new StringContent(jsonReq, Encoding.UTF8, "application/json");
                }
                else
                {
                    request.Content = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                }
            }

            // Declared outside the try so the catch can report whatever status and body had
            // arrived.
            HttpResponseMessage response = null;
            string responseContents = null;

            // Any exception from sending, from the timeout or from reading the body is wrapped as
            // RestClientCommunicationException. It carries the URI, the method and, if a response
            // arrived, its status and reason.
            try
            {
                // Send the request
                response = await TimeoutAfter(this.HttpClient.SendAsync(request), timeoutSeconds * 1000);

                // A response without Content leaves responseContents null, which the success path
                // returns as it is.
                if (response?.Content != null)
                {
                    responseContents = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception x)
            {
                // It's a communication exception
                throw new RestClientCommunicationException(completeUri, method, response?.StatusCode, response?.ReasonPhrase, x)
                {
                    RequestBody = jsonReq ?? string.Empty,
                    ResponseBody = responseContents ?? string.Empty
                };
            }

            // Ensure we got a successful response
            if (response.IsSuccessStatusCode || (response.StatusCode == HttpStatusCode.InternalServerError && acceptInternalServerError))
            {
                // A 2xx status returns the body. A 500 does too when acceptInternalServerError is
                // set, and every other status throws RestClientRequestException carrying both
                // bodies.
                return responseContents;
            }
            else
            {
                // It's a request exception
                throw new RestClientRequestException(completeUri, method, response.StatusCode, response.ReasonPhrase)
                {
                    RequestBody = jsonReq ?? string.Empty,
                    ResponseBody = responseContents ?? string.Empty
                };
            }
        }
    }
}
