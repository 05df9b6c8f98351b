/*
 * Answers an RPC that signs a base64 payload for an application and user key pair. After checking
 * that all three fields are non-empty, it decodes the payload and signs it first with the computer
 * key, then with the user key, timing each. It returns both signatures in base64 with their
 * durations. An IOException while signing as user leaves that signature null with duration 0. An
 * IOException while signing as computer ends the request with "Signing key not found".
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc.Handlers
{
    public class SignPayloadHandler : IRpcHandler
    {
        private static ILog logger = LogManager.GetLogger<SignPayloadHandler>();

        private readonly IRegistrationService RegistrationService;

        public SignPayloadHandler(IRegistrationService registrationService)
        {
            RegistrationService = registrationService;
        }

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                var signRequest = await connection.Receive<SignPayloadRequest>();
                var applicationKey = signRequest.ApplicationKey;
                var userKey = signRequest.UserKey;
                var payloadBase64 = signRequest.UnsignedPayloadBase64;

                // Any of the three being null or empty raises a plain Exception, and the final
                // catch sends its message back.
                if (string.IsNullOrEmpty(applicationKey) || string.IsNullOrEmpty(userKey) || string.IsNullOrEmpty(payloadBase64))
                {
                    throw new Exception("Missing parameters from request");
                }

                // Input that is not base64, such as "ab$c", throws FormatException here, and the
                // first catch below reports it.
                var payloadBytes = Convert.FromBase64String(payloadBase64);

                // The same timer is handed to both ThresholdTimer blocks, and Millis is read after
                // each block for the matching duration field.
                var timer = new ElapsedTimeWrapper();
                byte[] computerSignature;
                using (new ThresholdTimer(logger, "Signing as computer", timer))
                {
                    computerSignature = RegistrationService.SignAsComputer(applicationKey, payloadBytes);
                }
                var computerSignatureDurationMs = timer.Millis;

                var computerSignatureBase64 = Convert.ToBase64String(computerSignature);

                string userSignatureBase64 = null;
                long userSignatureDurationMs = 0;
                // Only IOException is suppressed here. Any other failure while signing as user
                // still fails the whole request through the outer catches.
                try
                {
                    byte[] userSignature;
                    using (new ThresholdTimer(logger, "Signing as user", timer))
                    {
                        userSignature = RegistrationService.Sign(applicationKey, userKey, payloadBytes);
                    }
                    userSignatureDurationMs = timer.Millis;
                    userSignatureBase64 = Convert.ToBase64String(userSignature);
                }
                catch (IOException)
                {
                    //Suppress it, because user key file might not exist
                }

                logger.Info("Payload signed successfully, sending response back to client");

                var response = new SignPayloadResponse
                {
                    UserSignatureBase64 = userSignatureBase64,
                    UserSignatureDuration = userSignatureDurationMs,
                    ComputerSignatureBase64 = computerSignatureBase64,
                    ComputerSignatureDuration = computerSignatureDurationMs
                };

                await connection.Send(response);
            }
            catch (FormatException)
            {
                await RpcUtilities.SendErrorResponse<SignPayloadResponse>(connection, "Payload is not a valid base64 string", logger);
            }
            catch (IOException)
            {
                await RpcUtilities.SendErrorResponse<SignPayloadResponse>(connection, "Signing key not found", logger);
            }
            catch (Exception ex)
            {
                await RpcUtilities.SendErrorResponse<SignPayloadResponse>(connection, ex.Message, logger);
            }
        }
    }
}
