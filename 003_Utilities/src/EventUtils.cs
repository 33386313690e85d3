using System;

namespace Utilities
{
    /// <summary>
    /// Process-wide events: the add-in's shutdown, which long-lived models, views and connections
    /// subscribe to, and a helper that raises a plain EventHandler.
    /// </summary>
    public static class EventUtils
    {
        public static event EventHandler OnApplicationShutdown;

        /// <summary>
        /// Tells every subscriber that the add-in is shutting down (Connect.OnBeginShutdown).
        /// </summary>
        public static void RaiseShutdownEvent()
        {
            OnApplicationShutdown?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Drops all subscribers, so nothing keeps them alive after shutdown.
        /// </summary>
        public static void ClearShutdownEvent()
        {
            OnApplicationShutdown = null;
        }

        /// <summary>
        /// Raises handler, if anyone subscribed, with sender and empty arguments.
        /// </summary>
        public static void RaiseEvent(EventHandler handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }
    }
}
