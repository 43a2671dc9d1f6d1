using System;
using System.Collections.Generic;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// Loads patch files, running at most a set number of downloads at once.
    /// </summary>
    public abstract class PatchLoader : IDisposable
    {
        private readonly object _lock = new object();

        private readonly Queue<string> _queuedUrls = new Queue<string>();

        private readonly List<PatchDownloader> _runningDownloaders = new List<PatchDownloader>();

        private readonly int _maxParallelRequests;

        private readonly TimeSpan _timeout;

        private readonly int _retryLimit;

        protected PatchLoader(int maxParallelRequests, TimeSpan timeout, int retryLimit)
        {
            _maxParallelRequests = maxParallelRequests;
            _timeout = timeout;
            _retryLimit = retryLimit;
        }

        /// <summary>
        /// Raised with the url and content of a loaded patch.
        /// </summary>
        public event Action<string, string> PatchLoaded;

        /// <summary>
        /// Raised with the url, last error and number of tries of a failed patch.
        /// </summary>
        public event Action<string, string, int> PatchFailed;

        /// <summary>
        /// Queues a patch; it starts as soon as fewer than the maximum of downloads run.
        /// </summary>
        public void Load(string patchUrl)
        {
            lock (_lock)
            {
                _queuedUrls.Enqueue(patchUrl);
            }
            StartNext();
        }

        internal abstract PatchDownloader CreateDownloader();

        internal void ExecuteSuccess(PatchDownloader downloader, string url, string content)
        {
            Finish(downloader);
            PatchLoaded?.Invoke(url, content);
            StartNext();
        }

        internal void ExecuteFailure(PatchDownloader downloader, string url, string errorMessage, int numTries)
        {
            Finish(downloader);
            PatchFailed?.Invoke(url, errorMessage, numTries);
            StartNext();
        }

        /// <summary>
        /// Drops the queued patches and aborts the running downloads.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _queuedUrls.Clear();
                _runningDownloaders.ForEach(downloader => downloader.Dispose());
                _runningDownloaders.Clear();
            }
        }

        private void Finish(PatchDownloader downloader)
        {
            lock (_lock)
            {
                _runningDownloaders.Remove(downloader);
            }
            downloader.Dispose();
        }

        private void StartNext()
        {
            lock (_lock)
            {
                if (_queuedUrls.Count > 0 && _runningDownloaders.Count < _maxParallelRequests)
                {
                    var downloader = CreateDownloader();
                    _runningDownloaders.Add(downloader);
                    downloader.Execute(_queuedUrls.Dequeue(), _timeout, _retryLimit);
                }
            }
        }
    }
}
