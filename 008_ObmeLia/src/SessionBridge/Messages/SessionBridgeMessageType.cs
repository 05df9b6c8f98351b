namespace ObmeLia.SessionBridge.Messages;

/// <summary>
/// Enum representing message types sent over the DVC channels
/// </summary>
public enum SessionBridgeMessageType
{
    /// <summary>
    /// Values start at 0x01, so a zero type prefix matches no member.
    /// </summary>
    HealthReportRequest = 0x01,
    HealthReportResponse = 0x02,
    HandshakeInit = 0x03,
    HandshakeResponse = 0x04,
    HandshakeFinished = 0x05,
    HandshakeAck = 0x06,
    HandshakeError = 0x07,
}
