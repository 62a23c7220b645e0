/*
 * Get, Post and Put differ only in the method and in whether a body is given, and all of them run
 * Send. Send builds one request and reads the whole answer as text before it looks at the status.
 * It then awaits one of the two callbacks, or neither when the caller cancels, so the returned
 * Task ends only after that callback's task ends. The only shared state is the static HttpClient,
 * whose own timeout is switched off so each call's deadline comes from its own token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObreRo.Network
{
    /// <summary>
    /// JSON over HTTP for the API classes. The body is already serialized by the caller and sent as
    /// application/json; a 2xx answer is deserialized (Newtonsoft) and handed to onSuccess, any
    /// other status goes to onFailure with the raw response text. Transport errors and timeouts
    /// (Config.HTTP_CLIENT_TIMEOUT_SECONDS) also go to onFailure; a request the caller cancels ends
    /// silently.
    /// </summary>
    public static class WebClient
    {
        /// <summary>
        /// No client-wide timeout, so the per-call CancelAfter sets the only deadline.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public static Task Get<T>(Uri uri, Func<Uri, T, Task> onSuccess,
            Func<Uri, HttpStatusCode, string, Task> onFailure,
            Dictionary<string, string> headers = null, CancellationToken cancellationToken = default)
        {
            return Send(HttpMethod.Get, uri, onSuccess, onFailure, null, headers, cancellationToken);
        }

        public static Task Post<T>(Uri uri, Func<Uri, T, Task> onSuccess,
            Func<Uri, HttpStatusCode, string, Task> onFailure,
            string body = null, Dictionary<string, string> headers = null, CancellationToken cancellationToken = default)
        {
            return Send(HttpMethod.Post, uri, onSuccess, onFailure, body, headers, cancellationToken);
        }

        public static Task Put<T>(Uri uri, Func<Uri, T, Task> onSuccess,
            Func<Uri, HttpStatusCode, string, Task> onFailure,
            string body = null, Dictionary<string, string> headers = null, CancellationToken cancellationToken = default)
        {
            return Send(HttpMethod.Put, uri, onSuccess, onFailure, body, headers, cancellationToken);
        }

        private static async Task Send<T>(HttpMethod method, Uri uri, Func<Uri, T, Task> onSuccess,
            Func<Uri, HttpStatusCode, string, Task> onFailure,
            string body, Dictionary<string, string> headers, CancellationToken cancellationToken)
        {
            HttpStatusCode status;
            string text;
            // Fires on the caller's token or on the deadline. It is disposed once the response has
            // been read.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cts.CancelAfter(TimeSpan.FromSeconds(Config.HTTP_CLIENT_TIMEOUT_SECONDS));
                try
                {
                    using (var request = new HttpRequestMessage(method, uri))
                    {
                        if (headers != null)
                        {
                            foreach (var header in headers)
                            {
                                // The header format is not checked and a null value is sent as
                                // empty. Headers the request cannot carry, such as content
                                // headers, are dropped silently because the return value is
                                // ignored.
                                request.Headers.TryAddWithoutValidation(header.Key, header.Value ?? "");
                            }
                        }
                        if (body != null)
                        {
                            // Only a null body skips this; an empty string still sends JSON
                            // content with charset utf-8.
                            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                        }
                        using (var response = await Client.SendAsync(request, cts.Token))
                        {
                            status = response.StatusCode;
                            // Read inside the try, so a failure while reading the body also
                            // reaches the catches.
                            text = response.Content == null ? "" : await response.Content.ReadAsStringAsync();
                        }
                    }
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    // The filter checks the caller's own token, not the linked one. A cancelled
                    // caller gets no callback even if the deadline also passed.
                    return;
                }
                catch (OperationCanceledException ex)
                {
                    // Only the deadline can cancel here, so it is reported as 408 with the
                    // exception's message.
                    await onFailure(uri, HttpStatusCode.RequestTimeout, ex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    // Network and other errors get a 503 made up here, not one sent by the server.
                    await onFailure(uri, HttpStatusCode.ServiceUnavailable, ex.Message);
                    return;
                }
            }

            // A 404, for example, hands the raw body to onFailure without parsing it.
            if ((int)status < 200 || (int)status > 299)
            {
                await onFailure(uri, status, text);
                return;
            }

            T result;
            try
            {
                // An empty 2xx body, such as a 204, still calls onSuccess, with null for reference
                // types.
                if (string.IsNullOrWhiteSpace(text))
                {
                    result = default(T);
                }
                else if (typeof(IList).IsAssignableFrom(typeof(T)) && text.TrimStart().StartsWith("{"))
                {
                    // A list asked of an enveloped answer ({"S","M","D":[...]}): /vehicles/search is
                    // read both ways by the API class, so the list is taken from D.
                    var data = JObject.Parse(text)["D"];
                    // A reply with no D gives default(T). A malformed object throws JsonException
                    // and goes to the catch below.
                    result = data == null ? default(T) : data.ToObject<T>();
                }
                else
                {
                    // Used for non-list types and for replies that are a bare JSON array.
                    result = JsonConvert.DeserializeObject<T>(text);
                }
            }
            catch (JsonException ex)
            {
                // onFailure can receive a 2xx status here, because only parsing failed.
                await onFailure(uri, status, ex.Message);
                return;
            }
            // Outside the try, so an exception thrown by onSuccess reaches the caller instead of
            // onFailure.
            await onSuccess(uri, result);
        }
    }
}
