using System;

namespace ObmeLia.SessionBridge.Messages;

/// <summary>
/// Marker interface for all session bridge messages
/// </summary>
public interface ISessionBridgeMessage
{
    /// <summary>
    /// Fully qualified System.Guid, the same type as MessageId below.
    /// </summary>
    System.Guid SessionId { get; }
    DateTime Timestamp { get; }
    Guid MessageId { get; }
}
