/*
 * Produces an Fms whose manifest loader depends on the configured mode: passthrough file loading
 * or HTTP-based versioned file loading. Instances come from From or NewBuilder.
 * SynchronizationContext must be set before Build, because Validate throws without it. Build hands
 * Fms a factory delegate rather than a loader, so each call of the delegate creates a new loader
 * that reads the builder's current context.
 */
using System;
using System.Threading;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// Builder implementation capable of producing FMS instances running over HTTP.
    /// </summary>
    public class HttpFmsBuilder : FmsBuilder
    {
        /// <summary>
        /// Protected, so callers obtain builders through From or NewBuilder.
        /// </summary>
        protected HttpFmsBuilder(FmsConfig config) : base(config) {}

        public static HttpFmsBuilder From(FmsConfig config)
        {
            return new HttpFmsBuilder(config);
        }

        public static HttpFmsBuilder NewBuilder()
        {
            return From(new FmsConfig());
        }

        private SynchronizationContext _syncContext;

        /// <summary>
        /// Sets the synchronization context for asynchronous operations.
        /// </summary>
        /// <param name="context">Context to use.</param>
        /// <returns>The builder instance.</returns>
        public HttpFmsBuilder SynchronizationContext(SynchronizationContext context)
        {
            _syncContext = context;
            return this;
        }

        /// <inheritdoc />
        public override Fms Build()
        {
            // Runs first so that no Fms is built from an invalid configuration or without a
            // context.
            Validate();

            Func<IManifestLoader> loader = null;
            // For any mode other than these two cases, loader stays null and Fms receives a null
            // factory.
            switch (_config.Mode)
            {
                case FmsMode.Passthrough:
                    loader = () => new PassthroughFileManifestLoader();
                    break;
                case FmsMode.VersionedFile:
                    loader = () => new HttpVersionedFileManifestLoader(_syncContext);
                    break;
            }

            return new Fms(this, loader);
        }

        /// <inheritdoc />
        protected override void Validate()
        {
            base.Validate();

            if (_syncContext == null)
            {
                throw new InvalidOperationException("SynchronizationContext can't be null.");
            }
        }
    }
}
