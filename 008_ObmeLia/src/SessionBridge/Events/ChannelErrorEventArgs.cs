/*
 * Bundles a required error message with an optional exception for handlers of a channel error
 * event.
 */
using System;

namespace ObmeLia.SessionBridge.Events
{
    /// <summary>
    /// Event arguments for channel error events
    /// </summary>
    public class ChannelErrorEventArgs : EventArgs
    {
        public string Message { get; }
        public Exception? Exception { get; }

        public ChannelErrorEventArgs(string message, Exception? exception = null)
        {
            Message = message ?? throw new ArgumentNullException(nameof(message));
            // Null is allowed here, so handlers must check Exception before using it.
            Exception = exception;
        }
    }
}
