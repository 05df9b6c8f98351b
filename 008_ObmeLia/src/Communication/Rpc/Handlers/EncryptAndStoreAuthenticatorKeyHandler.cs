/*
 * Serves one RPC exchange: it reads a request, hands its application, user and authenticator keys
 * to the encryption service, then replies with an empty response or, on any exception, an error
 * response of the same type.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace ObmeLia.Communication.Rpc.Handlers
{
    internal class EncryptAndStoreAuthenticatorKeyHandler : IRpcHandler
    {
        private static readonly ILog _logger = LogManager.GetLogger<EncryptAndStoreAuthenticatorKeyHandler>();
        private readonly IDesktopAuthenticatorEncryptionService _desktopAuthenticatorEncryptionService;

        public EncryptAndStoreAuthenticatorKeyHandler(IDesktopAuthenticatorEncryptionService desktopAuthenticatorEncryptionService)
        {
            _desktopAuthenticatorEncryptionService = desktopAuthenticatorEncryptionService;
        }

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                // A failure while receiving also lands in the catch blocks, so it is answered with
                // an error response.
                var request = await connection.Receive<EncryptAndStoreAuthenticatorKeyRequest>();

                _desktopAuthenticatorEncryptionService.EncryptAndStoreAuthenticatorKey(request.ApplicationKey, request.UserKey, request.DesktopAuthenticatorKey);

                var response = new EncryptAndStoreAuthenticatorKeyResponse();
                _logger.Info("Authenticator key encrypted and stored successfully, sending response back to client");
                await connection.Send(response);
            }
            catch (System.IO.IOException)
            {
                // IO failures send a fixed message instead of the exception text; this clause must
                // precede the general catch.
                await RpcUtilities.SendErrorResponse<EncryptAndStoreAuthenticatorKeyResponse>(connection, "IO Exception thrown while encrypting and storing the Authenticator key", _logger);
            }
            catch (Exception ex)
            {
                // Any other exception's message is passed through as the error text.
                await RpcUtilities.SendErrorResponse<EncryptAndStoreAuthenticatorKeyResponse>(connection, ex.Message, _logger);
            }
        }
    }
}
