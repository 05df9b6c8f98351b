using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Communication.TrustedPeerRPC;
using ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessagingNamedPipes;
using ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessagingTCP;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using Polly.Retry;
using static ObmeLia.Configuration.Constants.TrustedPeerMessaging;

namespace TrustedPeerMessageBrokerService
{
    /// <summary>
    /// Brokers trusted-peer messages between the Secure Client and the Device Health App, each
    /// connecting to a listener of its own. The Secure Client's DHA.SSE.* requests are relayed to the
    /// Device Health App and its replies handed back; the Secure Client is told when the Device
    /// Health App connects (MSB.SSE.HealthAppActivated) and disconnects (MSB.SSE.HealthAppDeactivated).
    /// </summary>
    public class TrustedPeerMessageBrokerService
    {
        private static readonly ILog Logger = LogManager.GetLogger<TrustedPeerMessageBrokerService>();

        private const string HealthAppSsePingEndpoint = "DHA.SSE.Ping";

        private static readonly string[] RelayedMethods =
        {
            HealthAppSseRegisterEndpoint,
            HealthAppSseTriggerEndpoint,
            HealthAppSsePingEndpoint
        };

        private readonly ITrustedPeerEndpointName _secureClientEndpoint;
        private readonly ITrustedPeerEndpointName _healthAppEndpoint;
        private readonly AsyncRetryPolicy _requestRetryPolicy;
        private readonly TrustedPeerRPCFactory _rpcFactory = new TrustedPeerRPCFactory();

        private CancellationTokenSource _stopping;
        private TrustedPeerRPCListener _secureClientListener;
        private TrustedPeerRPCListener _healthAppListener;
        private Task _healthAppAcceptLoop;
        private volatile TrustedPeerRPCConnection _secureClient;
        private volatile TrustedPeerRPCConnection _healthApp;

        /// <summary>
        /// Listens on the named pipes (or the loopback TCP ports) of <see cref="ObmeLia.Configuration.Constants.TrustedPeerMessaging"/>.
        /// </summary>
        public TrustedPeerMessageBrokerService(
            IWin32Wrapper win32Wrapper,
            IProcessService processService,
            IAuthenticodeCertificateService authenticodeCertificateService,
            ISerializeService serializeService,
            IUserService userService,
            IProcessFactory processFactory,
            AsyncRetryPolicy requestRetryPolicy,
            Transport transport = Transport.NamedPipe)
            : this(
                CreateEndpoint(transport, SecureClientListenerNamedPipe, SecureClientListenerPort, win32Wrapper, processService, authenticodeCertificateService, serializeService),
                CreateEndpoint(transport, HealthAppListenerNamedPipe, HealthAppListenerPort, win32Wrapper, processService, authenticodeCertificateService, serializeService),
                requestRetryPolicy)
        {
        }

        /// <param name="requestRetryPolicy">Retries a relayed request that failed on its transport,
        /// e.g. while the Device Health App reconnects.</param>
        public TrustedPeerMessageBrokerService(ITrustedPeerEndpointName secureClientEndpoint, ITrustedPeerEndpointName healthAppEndpoint, AsyncRetryPolicy requestRetryPolicy)
        {
            _secureClientEndpoint = secureClientEndpoint;
            _healthAppEndpoint = healthAppEndpoint;
            _requestRetryPolicy = requestRetryPolicy;
        }

        public void Start()
        {
            _stopping = new CancellationTokenSource();

            var relays = new Dictionary<string, Func<TrustedPeerMessage, Task<TrustedPeerMessage>>>();
            foreach (var method in RelayedMethods)
            {
                relays.Add(method, request => RelayToHealthApp(method, request));
            }

            _secureClientListener = _rpcFactory.TrustedPeerRPCListen(_secureClientEndpoint, relays);
            // The Device Health App offers the DHA.SSE.* methods and calls none of the broker's.
            _healthAppListener = _rpcFactory.TrustedPeerRPCListen(_healthAppEndpoint, new Dictionary<string, Func<TrustedPeerMessage, Task<TrustedPeerMessage>>>());
            _secureClientListener.Start();
            _healthAppListener.Start();

            AcceptLoop(_secureClientListener, _secureClientEndpoint, OnSecureClientConnected, _stopping.Token).SafeFireAndForget<TrustedPeerMessageBrokerService>();
            _healthAppAcceptLoop = AcceptLoop(_healthAppListener, _healthAppEndpoint, OnHealthAppConnected, _stopping.Token);
            Logger.Info($"Listening for the Secure Client on {_secureClientEndpoint.DisplayName()} and the Device Health App on {_healthAppEndpoint.DisplayName()}");
        }

        public void Stop()
        {
            Logger.Info("Stopping the trusted peer message broker");
            _stopping?.Cancel();
            _secureClientListener?.Cancel();
            _healthAppListener?.Cancel();
            _secureClient?.Cancel();
            _healthApp?.Cancel();
            _secureClient = null;
            _healthApp = null;
        }

        /// <summary>
        /// Healthy while the Device Health App listener accepts connections and the connected Device
        /// Health App, if any, answers a ping.
        /// </summary>
        public async Task<bool> CheckHealthAppConnectionAsync()
        {
            if (_healthAppAcceptLoop == null || _healthAppAcceptLoop.IsCompleted)
            {
                return false;
            }

            var healthApp = _healthApp;
            if (healthApp == null)
            {
                return true;
            }

            try
            {
                await healthApp.Call(HealthAppSsePingEndpoint, new TrustedPeerMessage());
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("The Device Health App did not answer the ping", e);
                return false;
            }
        }

        private static ITrustedPeerEndpointName CreateEndpoint(
            Transport transport,
            string pipeName,
            int port,
            IWin32Wrapper win32Wrapper,
            IProcessService processService,
            IAuthenticodeCertificateService authenticodeCertificateService,
            ISerializeService serializeService)
        {
            switch (transport)
            {
                case Transport.NamedPipe:
                    return new TrustedPeerEndpointNameNamedPipes(pipeName, NamedPipeSecurityRule.LocalReadWriteAuthUsersMultipleConnections,
                        win32Wrapper, processService, authenticodeCertificateService, serializeService, PipeServerRequirement.ListenOnly);
                case Transport.TCP:
                    return new TrustedPeerEndpointNameTCP(port, serializeService);
                default:
                    throw new ArgumentOutOfRangeException(nameof(transport), transport, "Unsupported trusted peer transport");
            }
        }

        /// <summary>
        /// Accepts peers until the broker stops. A peer that fails validation is refused and the next
        /// one awaited; any other failure ends the loop.
        /// </summary>
        private static async Task AcceptLoop(TrustedPeerRPCListener listener, ITrustedPeerEndpointName endpoint,
            Action<TrustedPeerRPCConnection> onConnected, CancellationToken stopping)
        {
            while (!stopping.IsCancellationRequested)
            {
                TrustedPeerRPCConnection connection;
                try
                {
                    connection = await listener.Accept();
                }
                catch (Exception) when (stopping.IsCancellationRequested)
                {
                    return;
                }
                catch (UnauthorizedAccessException e)
                {
                    Logger.Warn($"Refused a peer on {endpoint.DisplayName()}: {e.Message}");
                    continue;
                }
                catch (Exception e)
                {
                    Logger.ErrorAndReport($"Stopped accepting peers on {endpoint.DisplayName()}", e);
                    return;
                }

                onConnected(connection);
            }
        }

        private void OnSecureClientConnected(TrustedPeerRPCConnection secureClient)
        {
            Logger.Info($"Secure Client connected ({secureClient.connectionID})");
            secureClient.OnConnectionLoss = connection =>
            {
                connection.Cancel();
                // A newer connection may have taken this one's place.
                if (_secureClient?.connectionID == connection.id)
                {
                    Logger.Info($"Secure Client disconnected ({connection.id})");
                    _secureClient = null;
                }

                return Task.CompletedTask;
            };
            _secureClient = secureClient;

            if (_healthApp != null)
            {
                NotifySecureClient(HealthAppSseActivatedEndpoint);
            }
        }

        private void OnHealthAppConnected(TrustedPeerRPCConnection healthApp)
        {
            Logger.Info($"Device Health App connected ({healthApp.connectionID})");
            healthApp.OnConnectionLoss = connection =>
            {
                connection.Cancel();
                if (_healthApp?.connectionID == connection.id)
                {
                    Logger.Info($"Device Health App disconnected ({connection.id})");
                    _healthApp = null;
                    NotifySecureClient(HealthAppSseDeactivatedEndpoint);
                }

                return Task.CompletedTask;
            };
            _healthApp = healthApp;
            NotifySecureClient(HealthAppSseActivatedEndpoint);
        }

        private void NotifySecureClient(string method)
        {
            _secureClient?.Call(method, new TrustedPeerMessage()).SafeFireAndForget<TrustedPeerMessageBrokerService>();
        }

        /// <summary>
        /// Calls <paramref name="method"/> of the Device Health App with the request's fields and
        /// returns its reply.
        /// </summary>
        private Task<TrustedPeerMessage> RelayToHealthApp(string method, TrustedPeerMessage request)
        {
            return _requestRetryPolicy.ExecuteAsync(() =>
            {
                var healthApp = _healthApp ?? throw new IOException("The Device Health App is not connected");
                // The relayed call carries a request id of the broker's own connection.
                var relayed = new TrustedPeerMessage { Contents = new Dictionary<string, string>(request.Contents) };
                relayed.Contents.Remove(TrustedPeerRPCConnection.RequestIdFieldName);
                relayed.Contents.Remove(TrustedPeerRPCConnection.MethodFieldName);
                return healthApp.Call(method, relayed);
            });
        }
    }
}
