using System;
using System.Collections.Generic;
using log4net;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// <see cref="IManifestLoader" /> that maps names through a manifest of <c>file name=versioned file name</c> lines.
    /// </summary>
    public abstract class VersionedFileManifestLoader : IManifestLoader
    {
        protected static readonly ILog _logger = LogManager.GetLogger(typeof(VersionedFileManifestLoader));

        protected Fms _fms;

        private readonly Dictionary<string, string> _versionedNames = new Dictionary<string, string>();

        private Action _onLoaded;

        private Action<string, int> _onFailed;

        public void Load(Fms fms, Action onLoaded, Action<string, int> onFailed)
        {
            _fms = fms;
            _onLoaded = onLoaded;
            _onFailed = onFailed;
            Execute(fms.ManifestUrl);
        }

        /// <summary>
        /// Starts loading the manifest; ends in <see cref="ExecuteSuccess" /> or <see cref="ExecuteFailure" />.
        /// </summary>
        protected internal abstract void Execute(string manifestUrl);

        /// <summary>
        /// Reads the loaded manifest and reports success.
        /// </summary>
        protected void ExecuteSuccess(string content)
        {
            foreach (var line in content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = line.IndexOf('=');
                if (separator >= 0)
                {
                    _versionedNames[line.Substring(0, separator)] = line.Substring(separator + 1);
                }
            }
            _onLoaded();
        }

        /// <summary>
        /// Reports the last error and the number of tries.
        /// </summary>
        protected void ExecuteFailure(string errorMessage, int numTries)
        {
            _onFailed(errorMessage, numTries);
        }

        public string GetFileName(string fileName)
        {
            string versionedName;
            return _versionedNames.TryGetValue(fileName, out versionedName) ? versionedName : fileName;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
