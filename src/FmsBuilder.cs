using System;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// Base of the builders that produce <see cref="Fms" /> instances.
    /// </summary>
    public abstract class FmsBuilder
    {
        protected readonly FmsConfig _config;

        protected FmsBuilder(FmsConfig config)
        {
            _config = config;
        }

        internal FmsConfig Config
        {
            get { return _config; }
        }

        /// <summary>
        /// Builds the FMS.
        /// </summary>
        public abstract Fms Build();

        /// <summary>
        /// Throws <see cref="InvalidOperationException" /> when the configuration can't be built.
        /// </summary>
        protected virtual void Validate()
        {
            if (_config.Mode == FmsMode.VersionedFile && string.IsNullOrEmpty(_config.ManifestUrl))
            {
                throw new InvalidOperationException("ManifestUrl can't be null or empty.");
            }
        }
    }
}
