/*
 * Builds in-process RPC connections by matching a pipe name to a shimmed client connection wired
 * to the matching handler. A Send followed by a Receive on that connection then runs the handler
 * directly instead of crossing a pipe. Each call creates a new handler and connection around the
 * shared registration or session logout service. An unknown pipe name throws
 * InvalidOperationException, and waiting for a server-side connection is not supported.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Handlers;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.DesktopSessions;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc
{
    public class ShimmedRpcConnectionFactory : IRpcConnectionFactory
    {
        /// <summary>
        /// Shared by the four registration handlers built below, each of which receives this same
        /// service instance.
        /// </summary>
        private readonly IRegistrationService _registrationService;
        private readonly ISessionLogoutStorageService _sessionLogoutStorageService;

        public ShimmedRpcConnectionFactory(IRegistrationService registrationService,
            ISessionLogoutStorageService sessionLogoutStorageService)
        {
            _registrationService = registrationService;
            _sessionLogoutStorageService = sessionLogoutStorageService;
        }

        public Task<IRpcConnection> SecureConnectAsync(string pipeName)
        {
            IRpcConnection connection = null;
            switch (pipeName)
            {
                case "com.melmerex.dha.register":
                    // The client connection needs Send before Receive, because Receive gives the
                    // stored request to the handler. Its type arguments must match the request the
                    // handler reads and the response it sends.
                    connection = new ShimmedRpcClientConnection<RegisterRequest, RegisterResponse>(new RegisterHandler(_registrationService));
                    break;
                case "com.melmerex.dha.sign_payload":
                    connection = new ShimmedRpcClientConnection<SignPayloadRequest, SignPayloadResponse>(new SignPayloadHandler(_registrationService));
                    break;
                case "com.melmerex.dha.get_compkey":
                    connection = new ShimmedRpcClientConnection<GetComputerKeyRequest, GetComputerKeyResponse>(new GetComputerKeyHandler(_registrationService));
                    break;
                case "com.melmerex.dha.cleanup_registration_data":
                    connection = new ShimmedRpcClientConnection<CleanupRegistrationDataRequest, CleanupRegistrationDataResponse>(new CleanupRegistrationDataHandler(_registrationService));
                    break;
                case "com.melmerex.dha.store_session_logout_data":
                    // Session logout pairs SessionLogoutData with StoreSessionLogoutResponse and
                    // is served by its own storage service.
                    connection = new ShimmedRpcClientConnection<SessionLogoutData, StoreSessionLogoutResponse>(new StoreSessionLogoutHandler(_sessionLogoutStorageService));
                    break;
                default:
                    throw new InvalidOperationException("Unsupported pipe type " + pipeName);
            }
            // Nothing is awaited, so the connection is returned as an already completed task.
            return Task.FromResult(connection);
        }

        /// <summary>
        /// The shim hands each client its handler directly, so it has no server side to wait on.
        /// </summary>
        public Task<IRpcConnection> WaitForSecureConnectionAsync(string pipeName, CancellationToken cancellationToken)
            => throw new NotSupportedException("In-process connections have no server side: " + pipeName);
    }
}
