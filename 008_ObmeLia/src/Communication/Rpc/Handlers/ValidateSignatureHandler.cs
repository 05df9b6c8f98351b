/*
 * Handles one signature-check RPC exchange. It reads a ValidateSignatureRequest from the
 * connection and checks that all four string fields are present. It then decodes the signature and
 * signed payload from base64 and asks the registration service whether the signature is valid for
 * the given application and user keys. The boolean result goes back as a
 * ValidateSignatureResponse, and failures are reported as an error response of that same type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.Logging;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using RpcMessage = ObmeLia.Communication.Rpc.Messages;

namespace ObmeLia.Communication.Rpc.Handlers
{
    public class ValidateSignatureHandler : IRpcHandler
    {
        private readonly IRegistrationService RegistrationService;
        private static ILog logger = LogManager.GetLogger<ValidateSignatureHandler>();

        public ValidateSignatureHandler(IRegistrationService registrationService)
        {
            RegistrationService = registrationService;
        }

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                RpcMessage.ValidateSignatureRequest message = await connection.Receive<RpcMessage.ValidateSignatureRequest>();
                string applicationKey = message.ApplicationKey;
                string userKey = message.UserKey;
                string signatureBase64 = message.SignatureBase64;
                string signedPayloadBase64 = message.SignedPayloadBase64;

                // A null, empty or whitespace-only field, such as a UserKey of " ", throws here
                // and reaches the general catch, so the caller gets "Missing parameters from
                // request".
                if (new[] { applicationKey, userKey, signatureBase64, signedPayloadBase64 }.Any(string.IsNullOrWhiteSpace))
                {
                    throw new ArgumentException("Missing parameters from request");
                }

                // Invalid base64 in either field throws FormatException, which is answered below
                // with a fixed message instead of the exception text.
                byte[] signature = Convert.FromBase64String(signatureBase64);
                byte[] signedPayload = Convert.FromBase64String(signedPayloadBase64);

                ValidateSignatureResponse response = new ValidateSignatureResponse
                {
                    IsValid = RegistrationService.VerifySignature(applicationKey, userKey, signedPayload, signature)
                };

                await connection.Send(response);
            }
            catch (FormatException)
            {
                await RpcUtilities.SendErrorResponse<ValidateSignatureResponse>(
                    connection,
                    "Bad format for base64 parameter",
                    logger
                );
            }
            catch (Exception ex)
            {
                // Any other failure, whether from Receive, VerifySignature or Send, passes its
                // exception message to the caller.
                await RpcUtilities.SendErrorResponse<ValidateSignatureResponse>(
                    connection,
                    ex.Message,
                    logger
                );
            }
        }
    }
}
