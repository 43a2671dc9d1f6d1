using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Cytera.Manimal.Async;
using Cytera.Manimal.Http;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    ///     <see cref="PatchDownloader" /> that downloads a patch file using HTTP calls.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability",
        "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible",
        Justification = "Intentionally not supporting COM.")]
    [SuppressMessage("Microsoft.Design",
        "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "Implements IDisposable")]
    internal sealed class HttpPatchDownloader : PatchDownloader
    {
        /// <summary>
        /// Synchronization context.
        /// </summary>
        private readonly SynchronizationContext _syncContext;

        /// <summary>
        /// Url to load.
        /// </summary>
        private string _url;

        /// <summary>
        /// The timeout value.
        /// </summary>
        private int _timeout;

        /// <summary>
        /// The retry limit.
        /// </summary>
        private int _retryLimit;

        /// <summary>
        /// Tracks count of tries.
        /// </summary>
        private int _numTries;

        /// <summary>
        /// Current request.
        /// </summary>
        private HttpRequestAsyncHandle _activeRequest;

        /// <summary>
        /// Whether or not this instance is disposed.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpPatchDownloader" /> class.
        /// </summary>
        /// <param name="patchLoader">Patch loader.</param>
        /// <param name="syncContext">Synchronization context.</param>
        internal HttpPatchDownloader(PatchLoader patchLoader, SynchronizationContext syncContext) : base(patchLoader)
        {
            _syncContext = syncContext;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Abort running request.
                    if (_activeRequest != null)
                    {
                        _activeRequest.Abort();
                        _activeRequest = null;
                    }
                }
            }

            // Set outside the guard so repeated calls still reach the base Dispose each time.
            _isDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Executes the patch load request.
        /// </summary>
        /// <param name="patchUrl">Patch url.</param>
        /// <param name="timeout">The timeout to use.</param>
        /// <param name="retryLimit">The retry limit to apply.</param>
        protected internal override void Execute(string patchUrl,
            TimeSpan timeout,
            int retryLimit)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("PatchDownloader");
            }
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Executing patch load request: url = {0}", patchUrl);
            }

            // These values are kept because ExecuteRequest rebuilds the request from them on each
            // retry.
            _url = patchUrl;
            // The timeout is stored as whole milliseconds because every retry reuses it; fractions
            // of a millisecond are truncated by the cast.
            _timeout = (int) timeout.TotalMilliseconds;
            _retryLimit = retryLimit;
            ExecuteRequest();
        }

        /// <summary>
        /// Executes the patch request.
        /// </summary>
        private void ExecuteRequest()
        {
            var request = new HttpRequest();
            request.Url = new Uri(_url);
            request.Timeout = _timeout;

            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("Patch load request started.");
            }

            // Handling runs on the given context, so the patch loader callbacks and any retry
            // happen there rather than on the HTTP thread.
            var callback = ThreadUtils.SyncContextCallback<IHttpResponse>(_syncContext, ProcessResponse);
            _activeRequest = request.AsGetAsync(callback, "GET");
        }

        /// <summary>
        /// Processes the response.
        /// </summary>
        /// <param name="response">Response to process.</param>
        private void ProcessResponse(IHttpResponse response)
        {
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("Patch load request completed.");
            }

            switch (response.ResponseStatus)
            {
                case ResponseStatus.Success:
                    _patchLoader.ExecuteSuccess(this, _url, response.Content);
                    break;
                // An aborted request comes from Dispose, so it neither retries nor reports to the
                // patch loader.
                case ResponseStatus.Aborted:
                    break;
                default:
                    // Executing failure.
                    if (_logger.IsWarnEnabled)
                    {
                        _logger.WarnFormat("Patch load request error:\n{0}", response.ErrorMessage);
                    }
                    // The counter is incremented before comparing, so a retry limit of 2 allows
                    // three requests and reports 3 tries on final failure; a limit of 0 reports
                    // failure after the first error.
                    if (++_numTries <= _retryLimit)
                    {
                        ExecuteRequest();
                    }
                    else
                    {
                        _patchLoader.ExecuteFailure(this, _url, response.ErrorMessage, _numTries);
                    }
                    break;
            }
        }
    }
}
