using System;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// <see cref="IManifestLoader" /> that keeps every file name as it is.
    /// </summary>
    internal sealed class PassthroughFileManifestLoader : IManifestLoader
    {
        public void Load(Fms fms, Action onLoaded, Action<string, int> onFailed)
        {
            onLoaded();
        }

        public string GetFileName(string fileName)
        {
            return fileName;
        }

        public void Dispose()
        {
        }
    }
}
