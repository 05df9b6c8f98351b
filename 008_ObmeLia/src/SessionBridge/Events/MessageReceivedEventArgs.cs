/*
 * Wraps one received protocol message so event handlers get it through a single non-null property.
 */
using System;
using ObmeLia.SessionBridge.Messages;

namespace ObmeLia.SessionBridge.Events
{
    /// <summary>
    /// Event arguments for message received events
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs
    {
        public ISessionBridgeMessage Message { get; }

        public MessageReceivedEventArgs(ISessionBridgeMessage message)
        {
            // Rejecting null here lets handlers read Message without a check.
            Message = message ?? throw new ArgumentNullException(nameof(message));
        }
    }
}
