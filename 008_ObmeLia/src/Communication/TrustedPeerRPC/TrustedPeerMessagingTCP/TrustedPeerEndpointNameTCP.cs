/*
 * Represents a TCP endpoint on the local machine, identified only by a port number. Listen wraps
 * the endpoint in a TCP message listener, and Connect opens a client socket to the loopback
 * address on that port and wraps it as a messaging connection; both pass on the same serialize
 * service.
 */
using ObmeLia.Utilities.Services;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessagingTCP
{
    public class TrustedPeerEndpointNameTCP : ITrustedPeerEndpointName
    {
        private readonly ISerializeService SerializeService;

        private int _port;
        public int Port
        {
            get
            {
                return _port;
            }
            private set
            {
                _port = value;
            }
        }

        public TrustedPeerEndpointNameTCP(int port, ISerializeService serializeService)
        {
            Port = port;
            SerializeService = serializeService;
        }

        public ITrustedPeerMessagingListener Listen()
        {
            return new TrustedPeerMessageListenerTCP(this, SerializeService);
        }

        public async Task<ITrustedPeerMessagingConnection> Connect()
        {
            TcpClient tcpClient = new TcpClient();
            // Only the loopback address is dialled, so this endpoint reaches a peer on the same
            // host only.
            await tcpClient.ConnectAsync(IPAddress.Loopback, Port);
            return new TrustedPeerMessagingConnectionTCP(tcpClient, SerializeService);
        }

        public string DisplayName()
        {
            // For example, port 5000 gives "tcp:5000".
            return string.Format("tcp:{0}", Port);
        }
    }
}
