/*
 * Receives a request over an RPC connection, decodes its base64 payload and signs it with the
 * device identity through the registration service. If the request names a KSP keypair, it adds a
 * second signature from that keypair. Both signatures go back base64-encoded in one response.
 * Every failure is turned into an error response sent on the same connection instead of being
 * rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc.Handlers
{
    /// <summary>
    /// Handles RPC requests to sign SSE payloads.
    /// </summary>
    public class SignSsePayloadHandler : IRpcHandler
    {
        private readonly IRegistrationService RegistrationService;
        private static readonly ILog logger = LogManager.GetLogger<SignSsePayloadHandler>();

        public SignSsePayloadHandler(IRegistrationService registrationService)
        {
            RegistrationService = registrationService;
        }

        /// <summary>
        /// Handles an incoming RPC connection that contains a request to sign an unsigned SSE payload
        /// </summary>
        /// <param name="connection">The rpc connection</param>
        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                var request = await connection.Receive<SignSsePayloadRequest>();
                int organizationId = request.OrganizationId;
                string? zeroTrustNetworkAccessDeviceId = request.ZeroTrustNetworkAccessDeviceId;
                string? secureClientEnrollKeypairName = request.SecureClientEnrollKeypairName;
                string payloadBase64 = request.UnsignedPayloadBase64;
                // These stay null until signing succeeds. A null registration signature in the
                // response means either no keypair name was given or keypair signing raised
                // IOException.
                string? registrationSignatureBase64 = null;
                string? deviceSignatureBase64 = null;

                // Only the device id and payload are required; the organization id and keypair
                // name are not checked. The thrown message reaches the client through the general
                // catch at the end.
                if (
                    string.IsNullOrEmpty(zeroTrustNetworkAccessDeviceId) ||
                    string.IsNullOrEmpty(payloadBase64))
                {
                    throw new Exception("Missing parameters from request");
                }

                // Invalid base64 makes this throw FormatException, which gets its own error
                // message below.
                byte[] payloadBytes = Convert.FromBase64String(payloadBase64);
                // Device signing is mandatory and runs first. An IOException here is not caught
                // locally, so it produces the "Signing key not found" response.
                deviceSignatureBase64 = Convert.ToBase64String(RegistrationService.SignAsSSEComputer(zeroTrustNetworkAccessDeviceId, organizationId, payloadBytes));
                // Only IOException is swallowed in this block, so any other failure from keypair
                // signing still aborts the whole request.
                if (!string.IsNullOrEmpty(secureClientEnrollKeypairName))
                {
                    try
                    {
                        registrationSignatureBase64 = Convert.ToBase64String(RegistrationService.SignWithKspKeypair(secureClientEnrollKeypairName, payloadBytes));
                    }
                    catch (IOException)
                    {
                        // KSP keypair wasn't found, so just skip the registration signature as that is optional
                    }
                }

                logger.Info("Payload signed successfully, sending response back to client");
                SignSsePayloadResponse response = new SignSsePayloadResponse { DeviceSignatureBase64 = deviceSignatureBase64, RegistrationSignatureBase64 = registrationSignatureBase64 };

                await connection.Send(response);
            }
            catch (FormatException)
            {
                // These specific handlers must stay ahead of the general Exception handler, or
                // their dedicated messages would never be used.
                await RpcUtilities.SendErrorResponse<SignSsePayloadResponse>(connection, "Payload is not a valid base64 string", logger, null);
                return;
            }
            catch (IOException)
            {
                await RpcUtilities.SendErrorResponse<SignSsePayloadResponse>(connection, "Signing key not found", logger, null);
                return;
            }
            catch (Exception ex)
            {
                // Any other failure, including the missing-parameter check, sends its exception
                // message as the error text.
                await RpcUtilities.SendErrorResponse<SignSsePayloadResponse>(connection, ex.Message, logger, null);
                return;
            }
        }
    }
}
