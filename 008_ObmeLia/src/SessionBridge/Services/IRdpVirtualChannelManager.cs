using ObmeLia.SessionBridge.Events;
using System;
using System.Threading.Tasks;

namespace ObmeLia.SessionBridge.Services;

/// <summary>
/// Interface for managing persistent RDP Virtual Channel connections with retry logic
/// </summary>
public interface IRdpVirtualChannelManager : IDisposable
{
    /// <summary>
    /// Current state of the channel manager
    /// </summary>
    RdpVirtualChannelManagerState State { get; }

    /// <summary>
    /// Indicates if the channel is currently connected and ready for communication
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Starts the virtual channel manager and attempts to open the channel with retry logic
    /// </summary>
    void Start();
    /// <summary>
    /// Remote connect, disconnect and logoff notifications are asynchronous, unlike Start.
    /// </summary>
    Task OnRemoteConnect();
    Task OnRemoteDisconnect();
    Task OnSessionLogoff();

    /// <summary>
    /// Event handlers for channel state changes
    /// </summary>
    void OnChannelError(object sender, ChannelErrorEventArgs args);
    /// <summary>
    /// Shaped to subscribe directly to IRdpVirtualChannelService.ChannelDisconnected, which also
    /// carries ChannelErrorEventArgs.
    /// </summary>
    void OnChannelDisconnected(object sender, ChannelErrorEventArgs args);
}
