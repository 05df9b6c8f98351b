/*
 * Keeps a single reconnecting RPC link to a trusted-peer endpoint and serves three incoming SSE
 * methods over it. Connect records the endpoint and starts the first attempt.
 * ConnectToMessageBroker then builds the link with a method-name-to-handler map and reschedules
 * itself on failure. A lost link sends control through ConnectionLoss, which clears the link,
 * starts a reconnect and then notifies OnConnectionLoss. The link field and the pending flag are
 * shared by these paths, and changes to the flag go through _connectLock.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Communication.TrustedPeerRPC;
using ObmeLia.Extensions;
using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Web.Services;


namespace ObmeLia.Communication.TrustedPeerRPC.Handlers
{
    public class RPCConnection
    {
        private ITrustedPeerRPCConnection _trustedPeerRpcConnection;
        private ITrustedPeerEndpointName _endpoint;

        private static readonly ILog Logger = LogManager.GetLogger<RPCConnection>();

        private readonly ITrustedPeerRPCHandler _sseRegisterHandler;
        private readonly ITrustedPeerRPCHandler _sseTriggerHandler;
        private readonly ITrustedPeerRPCHandler _ssePingHandler;
        /// <summary>
        /// Spaces attempts at least 15 seconds apart. It starts at construction time, so the first
        /// attempt runs without delay.
        /// </summary>
        private DateTime _earliestMessageBrokerConnectionRetry = DateTime.Now;
        private readonly object _connectLock = new object();
        /// <summary>
        /// Stays true from the start of an attempt until one succeeds, across any number of failed
        /// retries, so Connect calls in that time return early.
        /// </summary>
        private bool _connectPending;

        /// <summary>
        /// Invoked after a reconnect has already been scheduled, with the connection that was lost.
        /// </summary>
        public Func<ITrustedPeerMessagingConnection, Task> OnConnectionLoss;

        public RPCConnection(IDeviceHealthReporter deviceHealthReporter, IRpcClientService rpcClientService, ISerializeService serializeService, IJwtService jwtService)
        {
            _sseRegisterHandler = new SseRegisterHandler(deviceHealthReporter, rpcClientService, serializeService, jwtService);
            _sseTriggerHandler = new SseTriggerHandler(deviceHealthReporter, rpcClientService, serializeService);
            _ssePingHandler = new SsePingHandler(serializeService);
        }

        public async Task Connect(ITrustedPeerEndpointName endpoint)
        {
            lock (_connectLock)
            {
                // A link that is up, or an attempt in progress, makes a repeated call a no-op,
                // which keeps one link and one retry loop per instance.
                if (_trustedPeerRpcConnection != null)
                {
                    Logger.Info($"TrustedPeerEndpoint already connected to listener with ID {_trustedPeerRpcConnection.connectionID}");
                    return;
                }

                if (_connectPending)
                {
                    Logger.Info("TrustedPeerConnection attempt already in progress");
                    return;
                }

                _connectPending = true;
                _endpoint = endpoint;
            }
            await ConnectToMessageBroker();
        }

        public void Close()
        {
            Logger.Info("Closing TrustedPeerConnection");
            _trustedPeerRpcConnection?.Cancel();
        }

        /// <summary>
        /// Works only while a link is up. The field is null before the first success, after a
        /// failure and after a loss until the reconnect succeeds.
        /// </summary>
        public Task<TrustedPeerMessage> Call(string method, TrustedPeerMessage message)
        {
            return _trustedPeerRpcConnection.Call(method, message);
        }

        private Task ConnectionLoss(ITrustedPeerMessagingConnection connection)
        {
            _trustedPeerRpcConnection?.Cancel();
            lock (_connectLock)
            {
                _trustedPeerRpcConnection = null;
                // Re-arms the pending flag so Connect calls made during the reconnect return
                // early.
                _connectPending = true;
            }
            Task.Run(async () => await ConnectToMessageBroker()).SafeFireAndForget<RPCConnection>();

            return OnConnectionLoss?.Invoke(connection);
        }

        private async Task ConnectToMessageBroker()
        {
            // Example: if an attempt began at 10:00:00 and failed at 10:00:02, the retry computes
            // 13 seconds and waits them.
            TimeSpan waitTime = _earliestMessageBrokerConnectionRetry - DateTime.Now;

            if (waitTime > TimeSpan.Zero)
            {
                await Task.Delay(waitTime);
            }

            _earliestMessageBrokerConnectionRetry = DateTime.Now.AddSeconds(15);

            try
            {
                TrustedPeerRPCFactory trustedPeerRpcFactory = new TrustedPeerRPCFactory();
                // Incoming calls are routed by these exact method names, and unknown names find no
                // handler here.
                _trustedPeerRpcConnection = await trustedPeerRpcFactory.TrustedPeerRPCConnect(_endpoint,
                    new System.Collections.Generic.Dictionary<string, Func<TrustedPeerMessage, Task<TrustedPeerMessage>>>
                    {
                        { "DHA.SSE.Register", _sseRegisterHandler.Handle },
                        { "DHA.SSE.Trigger", _sseTriggerHandler.Handle },
                        { "DHA.SSE.Ping", _ssePingHandler.Handle }
                    });
                lock (_connectLock)
                {
                    _connectPending = false;
                }
                // The subscription is made on each new link, so every successful reconnect watches
                // its own link.
                _trustedPeerRpcConnection.OnConnectionLoss += ConnectionLoss;
                Logger.Info("TrustedPeerConnection ready");
            }
            catch (Exception e)
            {
                // A null field marks that no connection is up while the retry below is pending.
                _trustedPeerRpcConnection = null;

                Logger.Error($"Error trying to set up TrustedPeerConnection: {e.Message}");
                
                // Runs in the background without awaiting, and the retry itself honours the
                // 15-second spacing, so a failing endpoint is tried about every 15 seconds.
                Task.Run(async () => await ConnectToMessageBroker()).SafeFireAndForget<RPCConnection>();
            }            
        }
    }
}
