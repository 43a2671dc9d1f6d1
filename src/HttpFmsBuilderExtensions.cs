using System.Threading;

namespace Cytera.Manimal.Steamboat
{
    /// <summary>
    /// Extension methods for FMS builder.
    /// </summary>
    public static class HttpFmsBuilderExtensions
    {
        /// <summary>
        /// Sets the synchronization context for asynchronous operations.
        /// </summary>
        /// <param name="builder">Builder instance.</param>
        /// <param name="context">Synchronization context to use.</param>
        /// <returns>Original builder instance.</returns>
        public static HttpFmsBuilder SynchronizationContext(this FmsBuilder builder, SynchronizationContext context)
        {
            // The cast throws InvalidCastException when the builder is any FmsBuilder other than
            // an HttpFmsBuilder, so this extension only suits builders made by HttpFmsBuilder.
            return ((HttpFmsBuilder) builder).SynchronizationContext(context);
        }
    }
}
