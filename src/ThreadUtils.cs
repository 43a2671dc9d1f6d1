using System;
using System.Threading;

namespace Cytera.Manimal.Async
{
    /// <summary>
    /// Helpers for running callbacks on a synchronization context.
    /// </summary>
    public static class ThreadUtils
    {
        /// <summary>
        /// Returns a delegate that posts each call of the callback to the context.
        /// </summary>
        public static Action<T> SyncContextCallback<T>(SynchronizationContext context, Action<T> callback)
        {
            return arg => context.Post(state => callback(arg), null);
        }
    }
}
