namespace ObmeLia.SessionBridge.Messages;

/// <summary>
/// Interface for message serialization/deserialization with type routing
/// </summary>
public interface ISessionBridgeMessageSerializer
{
    /// <summary>
    /// Serializes a message with its type prefix
    /// </summary>
    byte[] Serialize(ISessionBridgeMessage message);

    /// <summary>
    /// Deserializes a message based on the type prefix
    /// </summary>
    ISessionBridgeMessage Deserialize(SessionBridgeMessageType messageType, byte[] jsonBytes);
}
