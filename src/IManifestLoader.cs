using System;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// Loads the manifest that an <see cref="Fms" /> maps file names with.
    /// </summary>
    public interface IManifestLoader : IDisposable
    {
        void Load(Fms fms, Action onLoaded, Action<string, int> onFailed);

        string GetFileName(string fileName);
    }
}
