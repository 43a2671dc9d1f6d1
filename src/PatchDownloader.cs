/*
 * Base for the downloaders a PatchLoader creates, one per patch. The loader keeps each downloader
 * in its running list until it finishes, then disposes it. Dispose(bool) is an empty hook for
 * subclasses.
 */
using System;
using log4net;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// Downloads one patch file and reports it to its <see cref="PatchLoader" />.
    /// </summary>
    internal abstract class PatchDownloader : IDisposable
    {
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(PatchDownloader));

        protected readonly PatchLoader _patchLoader;

        protected PatchDownloader(PatchLoader patchLoader)
        {
            _patchLoader = patchLoader;
        }

        /// <summary>
        /// retryLimit counts retries after the first try, so 1 allows two tries.
        /// </summary>
        protected internal abstract void Execute(string patchUrl, TimeSpan timeout, int retryLimit);

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
