/*
 * Immutable result: HttpRequest sets Content only on Success and ErrorMessage only on Error, and
 * leaves both null on Aborted.
 */
namespace Cytera.Manimal.Http
{
    /// <summary>
    /// <see cref="IHttpResponse" /> made by <see cref="HttpRequest" />.
    /// </summary>
    internal sealed class HttpResponse : IHttpResponse
    {
        internal HttpResponse(ResponseStatus responseStatus, string content, string errorMessage)
        {
            ResponseStatus = responseStatus;
            Content = content;
            ErrorMessage = errorMessage;
        }

        public ResponseStatus ResponseStatus { get; }

        public string Content { get; }

        public string ErrorMessage { get; }
    }
}
