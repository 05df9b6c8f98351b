/*
 * Serves trusted-peer messaging over TCP bound to the loopback address on the endpoint's port.
 * Start must run before Accept, which waits for one client. Accept wraps that client's stream and
 * the serializer in a messaging connection. The connection keeps its TcpClient, so cancelling it
 * also closes the socket.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessagingTCP
{
    public class TrustedPeerMessageListenerTCP : ITrustedPeerMessagingListener
    {
        private readonly TcpListener listener;
        private readonly ISerializeService SerializeService;

        public TrustedPeerMessageListenerTCP(TrustedPeerEndpointNameTCP trustedPeerEndpointNameTCP, ISerializeService serializeService)
        {
            this.SerializeService = serializeService;
            // Loopback binding means only processes on this machine can reach the port.
            this.listener = new TcpListener(IPAddress.Loopback, trustedPeerEndpointNameTCP.Port);
        }

        public void Start()
        {
            this.listener.Start();
        }

        /// <summary>
        /// Each call yields one connection; TcpListener throws if Start was not called first.
        /// </summary>
        public async Task<TrustedPeerMessagingConnection> Accept()
        {
            TcpClient client;
            while (true)
            {
                client = await listener.AcceptTcpClientAsync();
                break;
            }
            return new TrustedPeerMessagingConnectionTCP(client, SerializeService);
        }

        public void Cancel()
        {
            // Stopping the listener makes a pending Accept end with an exception instead of a
            // connection.
            this.listener.Stop();
        }
    }

    public class TrustedPeerMessagingConnectionTCP : TrustedPeerMessagingConnection
    {
        private readonly TcpClient client;

        /// <summary>
        /// The base class works on the client's network stream; the client itself is kept so Cancel
        /// can close the socket.
        /// </summary>
        public TrustedPeerMessagingConnectionTCP(TcpClient client, ISerializeService serializeService):base(client.GetStream(), serializeService)
        {
            this.client = client;
        }

        public override void Cancel()
        {
            // The socket is closed first, then the base class cancels its own work on the stream.
            client.Close();
            base.Cancel();
        }
    }
}
