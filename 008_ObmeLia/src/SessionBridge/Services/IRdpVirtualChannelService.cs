using ObmeLia.SessionBridge.Events;
using ObmeLia.SessionBridge.Messages;
using System;
using System.Threading.Tasks;

namespace ObmeLia.SessionBridge.Services;

/// <summary>
/// Interface for managing RDP Virtual Channel communication
/// </summary>
public interface IRdpVirtualChannelService : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Indicates if the virtual channel is connected and ready to send/receive data
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Opens the RDP virtual channel for communication
    /// </summary>
    /// <returns>True if successfully opened, false otherwise</returns>
    bool OpenChannel();

    /// <summary>
    /// Closes the RDP virtual channel
    /// </summary>
    Task CloseChannelAsync();

    /// <summary>
    /// Sends a message over the virtual channel with a message type prefix
    /// </summary>
    /// <param name="messageType">The type of message being sent</param>
    /// <param name="message">The message object to serialize and send</param>
    void SendMessage(SessionBridgeMessageType messageType, ISessionBridgeMessage message);

    /// <summary>
    /// Event triggered when a message is received from the CAs (Device Health) 
    /// </summary>
    event EventHandler<MessageReceivedEventArgs> MessageReceived;

    /// <summary>
    /// Event triggered when an error occurs on the channel
    /// </summary>
    event EventHandler<ChannelErrorEventArgs> ChannelError;

    /// <summary>
    /// Event triggered when the channel is disconnected
    /// </summary>
    event EventHandler<ChannelErrorEventArgs> ChannelDisconnected;
}
