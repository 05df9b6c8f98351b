/*
 * Declares the trusted peer stack in two layers: a messaging connection and listener that move
 * single messages, and an RPC connection and listener that make named method calls returning a
 * reply message. An endpoint name links them by connecting to give a messaging connection or
 * listening to give a messaging listener. Every connection and listener exposes Cancel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace ObmeLia.Communication.TrustedPeerRPC
{
    [SuppressMessage(
        "GeneratedCode", "NEC001W: Do not use Task.ConfigureAwait(false) in async method body",
        Justification = "Inteface code needs not to know this.")]
    public interface ITrustedPeerMessagingConnection
    {
        string id
        {
            get;
        }

        Task<TrustedPeerMessage> Receive();
        Task Send(TrustedPeerMessage message);
        void Cancel();
    }

    [SuppressMessage(
        "GeneratedCode", "NEC001W: Do not use Task.ConfigureAwait(false) in async method body",
        Justification = "Inteface code needs not to know this.")]
    public interface ITrustedPeerMessagingListener
    {
        /// <summary>
        /// Returns the concrete TrustedPeerMessagingConnection type, not the interface.
        /// </summary>
        Task<TrustedPeerMessagingConnection> Accept();
        void Start();
        void Cancel();
    }

    [SuppressMessage(
        "GeneratedCode", "NEC001W: Do not use Task.ConfigureAwait(false) in async method body",
        Justification = "Inteface code needs not to know this.")]
    public interface ITrustedPeerRPCConnection
    {
        string connectionID
        {
            get;
        }

        /// <summary>
        /// Receives the lost messaging connection and returns a task, so the handler can do
        /// asynchronous work; it can be replaced at any time through the setter.
        /// </summary>
        Func<ITrustedPeerMessagingConnection, Task> OnConnectionLoss { get; set; }

        Task<TrustedPeerMessage> Call(string method, TrustedPeerMessage message, string requestId = null);
        void Cancel();
    }

    [SuppressMessage(
        "GeneratedCode", "NEC001W: Do not use Task.ConfigureAwait(false) in async method body",
        Justification = "Inteface code needs not to know this.")]
    public interface ITrustedPeerRPCListener
    {
        void Start();
        Task<TrustedPeerRPCConnection> Accept();
        void Cancel();
    }

    [SuppressMessage(
        "GeneratedCode", "NEC001W: Do not use Task.ConfigureAwait(false) in async method body",
        Justification = "Inteface code needs not to know this.")]
    public interface ITrustedPeerEndpointName
    {
        Task<ITrustedPeerMessagingConnection> Connect();
        ITrustedPeerMessagingListener Listen();
        string DisplayName();
    }
}
