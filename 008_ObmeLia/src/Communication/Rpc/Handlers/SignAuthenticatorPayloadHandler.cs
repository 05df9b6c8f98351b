/*
 * Receives one signing request over an RPC connection, decodes its base64 payload and has the
 * injected signing service sign it with the request's keypair type, application key and user key.
 * The signature goes back base64-encoded in a response. A failure at any step becomes an error
 * response of the same response type instead.
 */
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using System;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Rpc.Handlers;

/// <summary>
/// Handler for SignAuthenticatorPayloadRequest
/// </summary>
public class SignAuthenticatorPayloadHandler : IRpcHandler
{
    /// <summary>
    /// Static, so every handler instance logs through the same logger.
    /// </summary>
    private static ILog _logger = LogManager.GetLogger<SignAuthenticatorPayloadHandler>();
    private readonly IDesktopAuthenticatorSigningService _desktopAuthenticatorSigningService;

    /// <summary>
    /// Constructor
    /// </summary>
    public SignAuthenticatorPayloadHandler(IDesktopAuthenticatorSigningService desktopAuthenticatorSigningService)
    {
        _desktopAuthenticatorSigningService = desktopAuthenticatorSigningService;
    }

    /// <inheritdoc/>
    public async Task Handle(IRpcConnection connection)
    {
        try
        {
            var request = await connection.Receive<SignAuthenticatorPayloadRequest>();
            // Invalid base64 throws FormatException here, which reaches the general catch and is
            // sent as that exception's message.
            var decodedPayload = Convert.FromBase64String(request.UnsignedPayloadBase64);
            var desktopAuthenticatorSignature = Convert.ToBase64String(_desktopAuthenticatorSigningService.SignAuthenticatorPayload(
                request.KeypairType,
                request.ApplicationKey,
                request.UserKey,
                decodedPayload));
            
            _logger.Info("Authenticator payload signed successfully, sending response back to client");
            var response = new SignAuthenticatorPayloadResponse
            {
                DesktopAuthenticatorSignatureBase64 = desktopAuthenticatorSignature
            };
            await connection.Send(response);
        }
        catch (System.IO.IOException ioEx)
        {
            // IO failures send a fixed text rather than the exception's own message.
            await RpcUtilities.SendErrorResponse<SignAuthenticatorPayloadResponse>(connection, "IO Exception thrown while signing the authenticator payload", _logger);
        }
        catch (Exception e)
        {
            // Any other failure forwards its exception message to the client.
            await RpcUtilities.SendErrorResponse<SignAuthenticatorPayloadResponse>(connection, e.Message, _logger);
        }
    }
}
