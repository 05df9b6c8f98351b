using ObmeLia.SessionBridge.Events;
using ObmeLia.SessionBridge.Messages;

namespace ObmeLia.SessionBridge;

/// <summary>
/// States for the RDP Virtual Channel Manager
/// </summary>
public enum RdpVirtualChannelManagerState
{
    /// <summary>
    /// Closed is the zero value, so it is the default for an unset state.
    /// </summary>
    Closed,
    Opening,
    Open,
    Retrying
}
