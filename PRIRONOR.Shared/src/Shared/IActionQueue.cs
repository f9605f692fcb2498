using System;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// The application's action queue, as seen from the shared code (the App implements it).
    /// </summary>
    public interface IActionQueue
    {
        /// <summary>
        /// Queues a delegate to run after the actions already queued.
        /// </summary>
        void AddActionPost(Action targetFunction, object payload = null, string requestor = null);
    }
}
