using System;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// File manifest system: once loaded, maps file names to the names to fetch.
    /// </summary>
    public class Fms : IDisposable
    {
        private readonly Func<IManifestLoader> _loaderFactory;

        private IManifestLoader _loader;

        internal Fms(FmsBuilder builder, Func<IManifestLoader> loaderFactory)
        {
            _loaderFactory = loaderFactory;
            ManifestUrl = builder.Config.ManifestUrl;
            TimeoutSeconds = builder.Config.TimeoutSeconds;
            RetryLimit = builder.Config.RetryLimit;
        }

        public string ManifestUrl { get; }

        public int TimeoutSeconds { get; }

        public int RetryLimit { get; }

        /// <summary>
        /// Loads the manifest, then calls onLoaded, or onFailed with the last error and the number of tries.
        /// </summary>
        public void Load(Action onLoaded, Action<string, int> onFailed)
        {
            _loader = _loaderFactory();
            _loader.Load(this, onLoaded, onFailed);
        }

        /// <summary>
        /// Returns the versioned name of a listed file, else the name itself.
        /// </summary>
        public string GetFileName(string fileName)
        {
            return _loader.GetFileName(fileName);
        }

        /// <summary>
        /// Disposes the loader, aborting a running request.
        /// </summary>
        public void Dispose()
        {
            if (_loader != null)
            {
                _loader.Dispose();
            }
        }
    }
}
