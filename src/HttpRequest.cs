/*
 * Sends requests on one static HttpClient and turns every outcome into an IHttpResponse instead of
 * throwing. AsGetAsync starts SendAsync on the thread pool and returns a handle whose token aborts
 * the request. SendAsync links that token with a per-request timer, which is how it tells Aborted
 * apart from a timeout Error.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Cytera.Manimal.Http
{
    /// <summary>
    /// HTTP request sent on one shared <see cref="HttpClient" />.
    /// </summary>
    public class HttpRequest
    {
        /// <summary>
        /// With the client timeout infinite, the Timeout property alone bounds a request.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public Uri Url { get; set; }

        /// <summary>
        /// Timeout in milliseconds.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Sends the request with the given method without blocking, then calls the callback once.
        /// </summary>
        public HttpRequestAsyncHandle AsGetAsync(Action<IHttpResponse> callback, string method)
        {
            var handle = new HttpRequestAsyncHandle();
            // The callback runs once, on a thread-pool thread, after SendAsync returns.
            Task.Run(async () => callback(await SendAsync(new HttpMethod(method), handle._abort.Token)));
            return handle;
        }

        private async Task<IHttpResponse> SendAsync(HttpMethod method, CancellationToken abort)
        {
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(abort))
            {
                // Timeout is in milliseconds, so 1000 cancels after one second.
                timeout.CancelAfter(Timeout);
                try
                {
                    using (var message = new HttpRequestMessage(method, Url))
                    using (var response = await _client.SendAsync(message, timeout.Token))
                    {
                        // The body is read under the same token, so a slow body also counts toward
                        // the timeout.
                        var content = await response.Content.ReadAsStringAsync(timeout.Token);
                        return response.IsSuccessStatusCode
                            ? new HttpResponse(ResponseStatus.Success, content, null)
                            : new HttpResponse(ResponseStatus.Error, null, "HTTP status " + (int) response.StatusCode);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Abort is checked first, so a request both aborted and timed out reports
                    // Aborted.
                    return abort.IsCancellationRequested
                        ? new HttpResponse(ResponseStatus.Aborted, null, null)
                        : new HttpResponse(ResponseStatus.Error, null, "Timed out after " + Timeout + " ms.");
                }
                catch (Exception e)
                {
                    // Other failures, such as a refused connection, become Error with the
                    // exception message.
                    return new HttpResponse(ResponseStatus.Error, null, e.Message);
                }
            }
        }
    }
}
