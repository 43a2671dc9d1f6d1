using System.Threading;

namespace Cytera.Manimal.Http
{
    /// <summary>
    /// Handle of a running <see cref="HttpRequest" />.
    /// </summary>
    public class HttpRequestAsyncHandle
    {
        internal readonly CancellationTokenSource _abort = new CancellationTokenSource();

        /// <summary>
        /// Cancels the request; its callback then gets <see cref="ResponseStatus.Aborted" />.
        /// </summary>
        public void Abort()
        {
            _abort.Cancel();
        }
    }
}
