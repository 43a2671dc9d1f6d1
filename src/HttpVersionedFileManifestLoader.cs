/*
 * Loads a manifest with an HTTP GET and reports the outcome through the base class's
 * ExecuteSuccess or ExecuteFailure, retrying failed attempts up to the Fms retry limit. Execute
 * stores the URL and starts the first attempt. ExecuteRequest builds each attempt and keeps its
 * handle so Dispose can abort it. Responses arrive in ProcessResponse through a callback wrapped
 * by ThreadUtils.SyncContextCallback with the stored context.
 */
using Cytera.Manimal.Async;
using Cytera.Manimal.Http;
using System;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// <see cref="IManifestLoader"/> that loads manifest file using an HTTP call.
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "Intentionally not supporting COM."),
    SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Implements IDisposable")]
    internal sealed class HttpVersionedFileManifestLoader : VersionedFileManifestLoader
    {
        /// <summary>
        /// Sync context.
        /// </summary>
        private readonly SynchronizationContext _syncContext;

        /// <summary>
        /// Url to load.
        /// </summary>
        private string _url;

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
        /// Initializes a new instance of the <see cref="HttpVersionedFileManifestLoader"/> class.
        /// </summary>
        internal HttpVersionedFileManifestLoader(SynchronizationContext syncContext)
        {
            // Not null-checked here; HttpFmsBuilder.Build calls Validate, which requires a
            // context, before creating the factory that constructs this loader.
            _syncContext = syncContext;
        }

        /// <summary>
        /// Executes the manifest load request.
        /// </summary>
        /// <param name="manifestUrl">Manifest url.</param>
        protected internal override void Execute(string manifestUrl)
        {
            // A disposed loader refuses new work, since Dispose could no longer abort the request
            // it would start.
            if (_isDisposed)
            {
                throw new ObjectDisposedException("VersionedFileManifestLoader");
            }

            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Executing FMS manifest request: url = {0}", manifestUrl);
            }

            // Stored so that retries reuse the same URL. _numTries is not reset here, so a second
            // Execute on the same instance continues the earlier count.
            _url = manifestUrl;
            ExecuteRequest();
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // If the aborted request then reports ResponseStatus.Aborted, ProcessResponse
                    // ignores it.
                    if (_activeRequest != null)
                    {
                        _activeRequest.Abort();
                        _activeRequest = null;
                    }
                }
            }

            // Set even on repeated calls, and base.Dispose runs every time.
            _isDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Executes the request.
        /// </summary>
        private void ExecuteRequest()
        {
            var request = new HttpRequest();
            request.Url = new Uri(_url);
            // Recomputed for each attempt from _fms.TimeoutSeconds; for example, 1.5 seconds
            // becomes 1500 milliseconds, with any fraction of a millisecond truncated by the cast.
            request.Timeout = (int) TimeSpan.FromSeconds(_fms.TimeoutSeconds).TotalMilliseconds;

            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("FMS manifest request started.");
            }

            var callback = ThreadUtils.SyncContextCallback<IHttpResponse>(_syncContext, ProcessResponse);
            // Each attempt replaces the handle, so Dispose aborts only the latest attempt.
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
                _logger.Debug("FMS manifest request completed.");
            }

            switch (response.ResponseStatus)
            {
                case ResponseStatus.Success:
                    ExecuteSuccess(response.Content);
                    break;
                case ResponseStatus.Aborted:
                    // An aborted request reports neither success nor failure and is not retried.
                    break;
                default:
                    // Executing failure.
                    if (_logger.IsWarnEnabled)
                    {
                        _logger.WarnFormat("FMS manifest request error:\n{0}", response.ErrorMessage);
                    }
                    // The pre-increment gives RetryLimit + 1 attempts in total. With RetryLimit 2,
                    // the first and second failures retry (count 1, then 2), and the third failure
                    // reports with count 3. With RetryLimit 0, the first failure reports with
                    // count 1.
                    if (++_numTries <= _fms.RetryLimit)
                    {
                        ExecuteRequest();
                    }
                    else
                    {
                        ExecuteFailure(response.ErrorMessage, _numTries);
                    }
                    break;
            }
        }
    }
}
