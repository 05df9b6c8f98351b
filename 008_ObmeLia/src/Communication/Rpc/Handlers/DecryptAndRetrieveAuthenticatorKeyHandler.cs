/*
 * Serves one RPC exchange. It reads a request holding an application key and a user key, has the
 * injected encryption service decrypt the authenticator key, and sends it back in a response.
 * Failures become replies: a missing file or another IO failure goes to
 * RpcUtilities.SendErrorResponse, and any other exception yields an empty response. The logger is
 * static and shared by all instances.
 */
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Logging;
using ObmeLia.Communication.Rpc.Messages;
using System;
using System.IO;
using System.Threading.Tasks;
using ObmeLia.Utilities;

namespace ObmeLia.Communication.Rpc.Handlers
{
    /// <summary>
    /// Handler which decrypts and retrieves the authenticator key for the requested keys
    /// </summary>
    internal class DecryptAndRetrieveAuthenticatorKeyHandler : IRpcHandler
    {
        private readonly IDesktopAuthenticatorEncryptionService _desktopAuthenticatorEncryptionService;
        private static ILog _logger;
        public DecryptAndRetrieveAuthenticatorKeyHandler(IDesktopAuthenticatorEncryptionService desktopAuthenticatorEncryptionService)
        {
            _desktopAuthenticatorEncryptionService = desktopAuthenticatorEncryptionService;
        }
        /// <summary>
        /// Runs once per type, so every handler instance logs through the same logger.
        /// </summary>
        static DecryptAndRetrieveAuthenticatorKeyHandler()
        {
            _logger = LogManager.GetLogger<DecryptAndRetrieveAuthenticatorKeyHandler>();
        }

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                DecryptAndRetrieveAuthenticatorKeyRequest request = await connection.Receive<DecryptAndRetrieveAuthenticatorKeyRequest>();
                // The application key goes first and the user key second; swapping them would pass
                // the wrong values to the service.
                string key = _desktopAuthenticatorEncryptionService.DecryptAndRetrieveAuthenticatorKey(request.ApplicationKey, request.UserKey);

                DecryptAndRetrieveAuthenticatorKeyResponse getAuthenticatorKeyResponse = new DecryptAndRetrieveAuthenticatorKeyResponse
                {
                    DesktopAuthenticatorKey = key

                };

                _logger.Info($"Authenticator key decrypted and retrieved successfully, sending response back to client");
                await connection.Send(getAuthenticatorKeyResponse);
            }
            catch (FileNotFoundException ex)
            {
                // This catch must stay before the IOException catch, because FileNotFoundException
                // derives from IOException and would otherwise be caught by the broader handler.
                await RpcUtilities.SendErrorResponse<DecryptAndRetrieveAuthenticatorKeyResponse>(connection, ex.Message, _logger);
            }
            catch (IOException)
            {
                await RpcUtilities.SendErrorResponse<DecryptAndRetrieveAuthenticatorKeyResponse>(connection, $"IO Exception thrown while decrypting and retrieving the Authenticator key", _logger);
            }
            catch (Exception)
            {
                // Here DesktopAuthenticatorKey stays unset and no error response is sent, so the
                // client receives an empty response.
                DecryptAndRetrieveAuthenticatorKeyResponse getAuthenticatorKeyResponse = new DecryptAndRetrieveAuthenticatorKeyResponse();
                _logger.Info($"No authenticator key found, sending response back to client");
                await connection.Send(getAuthenticatorKeyResponse);
            }
        }

    }
}
