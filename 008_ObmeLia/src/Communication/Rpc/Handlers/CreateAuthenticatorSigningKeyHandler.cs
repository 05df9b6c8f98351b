/*
 * Handles one RPC exchange for creating an authenticator signing key. It reads a request from the
 * connection and passes its keypair type, application key and user key to the injected signing
 * service. The public key the service returns goes back to the client in a response. Any failure
 * is turned into an error response through RpcUtilities instead of escaping the handler.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace ObmeLia.Communication.Rpc.Handlers
{
    internal class CreateAuthenticatorSigningKeyHandler : IRpcHandler
    {
        private static readonly ILog _logger;
        private readonly IDesktopAuthenticatorSigningService _desktopAuthenticatorSigningService;

        public CreateAuthenticatorSigningKeyHandler(IDesktopAuthenticatorSigningService desktopAuthenticatorSigningService)
        {
            _desktopAuthenticatorSigningService = desktopAuthenticatorSigningService;
        }

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                // The request must be received first, because its three fields are the signing
                // service's only inputs.
                CreateAuthenticatorSigningKeyRequest request = await connection.Receive<CreateAuthenticatorSigningKeyRequest>();
                string publicKey = _desktopAuthenticatorSigningService.CreateAuthenticatorSigningKey(request.KeypairType, request.ApplicationKey, request.UserKey);
                CreateAuthenticatorSigningKeyResponse response = new CreateAuthenticatorSigningKeyResponse
                {
                    PublicKey = publicKey,
                };
                // This is logged before the send, so the success message appears even if sending
                // the response then fails.
                _logger.Info("Authenticator key created successfully, sending response back to client");
                await connection.Send(response);
            }
            catch (IOException)
            {
                // This clause must come before the general one, since IOException derives from
                // Exception and would otherwise never reach it; the client gets a fixed message
                // rather than the exception's text.
                await RpcUtilities.SendErrorResponse<CreateAuthenticatorSigningKeyResponse>(connection, "IO Exception thrown while creating the authenticator signing key", _logger, null);
            }
            catch (Exception exception)
            {
                // Any other failure sends the exception's own message text to the client.
                await RpcUtilities.SendErrorResponse<CreateAuthenticatorSigningKeyResponse>(connection, exception.Message, _logger, null);
            }
        }

        /// <summary>
        /// Runs once before the type is first used, so _logger is set before any Handle call.
        /// </summary>
        static CreateAuthenticatorSigningKeyHandler()
        {
            _logger = LogManager.GetLogger<CreateAuthenticatorSigningKeyHandler>();
        }
    }
}
