using System;
using Cytera.Manimal.Async;
using Cytera.Manimal.Http;
using System.Threading;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// <see cref="PatchLoader" /> that downloads patch files using HTTP calls.
    /// </summary>
    public sealed class HttpPatchLoader : PatchLoader
    {
        /// <summary>
        /// Synchronization context.
        /// </summary>
        private readonly SynchronizationContext _syncContext;

        /// <summary>
        /// Constructs a new patch loader.
        /// </summary>
        /// <param name="syncContext">Synchronization context.</param>
        /// <param name="maxParallelRequests">Maximum number of parallel requests.</param>
        /// <param name="timeout">The timeout to use.</param>
        /// <param name="retryLimit">Retry attempts.</param>
        public HttpPatchLoader(SynchronizationContext syncContext, int maxParallelRequests, TimeSpan timeout, int retryLimit)
        : base(maxParallelRequests, timeout, retryLimit)
        {
            // Validated here because every downloader created by this loader posts its callbacks
            // to this context.
            if (syncContext == null)
            {
                throw new ArgumentNullException("syncContext");
            }
            _syncContext = syncContext;
        }

        /// <summary>
        /// Creates a downloader using specified configuration.
        /// </summary>
        /// <returns>Downloader instance.</returns>
        internal override PatchDownloader CreateDownloader()
        {
            // Each downloader gets its own instance, so its try counter and active request are not
            // shared with others from this loader.
            return new HttpPatchDownloader(this, _syncContext);
        }
    }
}
