/*
 * Builds RPC listeners and connections on top of a trusted-peer endpoint's messaging layer. The
 * factory either wraps the endpoint's listener or awaits the endpoint's client connection. The
 * listener turns each accepted messaging connection into an RPC connection. Every connection built
 * here receives the caller's procedure lookup and the fixed value 60000.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObmeLia.Communication.TrustedPeerRPC
{
    public class TrustedPeerRPCFactory
    {
        /// <summary>
        /// This only builds the listener; Start is a separate call on the returned object.
        /// </summary>
        public TrustedPeerRPCListener TrustedPeerRPCListen(ITrustedPeerEndpointName endpoint, Dictionary<string, Func<TrustedPeerMessage, Task<TrustedPeerMessage>>> procedureLookup)
        {
            return new TrustedPeerRPCListener(endpoint.Listen(), procedureLookup);
        }

        public async Task<TrustedPeerRPCConnection> TrustedPeerRPCConnect(ITrustedPeerEndpointName endpoint, Dictionary<string, Func<TrustedPeerMessage, Task<TrustedPeerMessage>>> procedureLookup)
        {
            return new TrustedPeerRPCConnection(await endpoint.Connect(), procedureLookup, 60000);
        }
    }

    public class TrustedPeerRPCListener : ITrustedPeerRPCListener
    {
        /// <summary>
        /// The same dictionary reference is handed to every connection that Accept returns, so all
        /// of them share one lookup.
        /// </summary>
        private Dictionary<string, Func<TrustedPeerMessage, Task<TrustedPeerMessage>>> procedureLookup;
        private ITrustedPeerMessagingListener listener;
        public TrustedPeerRPCListener(ITrustedPeerMessagingListener messageListener, Dictionary<string, Func<TrustedPeerMessage, Task<TrustedPeerMessage>>> procedureLookup)
        {
            listener = messageListener;
            this.procedureLookup = procedureLookup;
        }

        public void Start()
        {
            listener.Start();
        }

        public async Task<TrustedPeerRPCConnection> Accept()
        {
            // Awaits the next connection from the wrapped listener and pairs it with the same
            // lookup and 60000 that the factory's Connect uses.
            return new TrustedPeerRPCConnection(await listener.Accept(), procedureLookup, 60000);
        }

        public void Cancel()
        {
            listener.Cancel();
        }
    }
}
