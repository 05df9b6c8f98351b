/*
 * Answers an RPC that returns the decrypted computer key for an application key. After rejecting a
 * null or empty key, it decrypts the stored key inside a ThresholdTimer. It then sends the key
 * together with the elapsed milliseconds. An IOException is reported as a missing key, and any
 * other exception is reported with its own message.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc.Handlers
{
    public class GetComputerKeyHandler : IRpcHandler
    {
        private static ILog logger = LogManager.GetLogger<GetComputerKeyHandler>();

        private readonly IRegistrationService RegistrationService;

        public GetComputerKeyHandler(IRegistrationService registrationService)
        {
            RegistrationService = registrationService;
        }

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                var request = await connection.Receive<GetComputerKeyRequest>();
                var applicationKey = request.ApplicationKey;

                // Unlike the cleanup handler, a key made only of whitespace passes this check.
                if (string.IsNullOrEmpty(applicationKey))
                {
                    throw new ArgumentException("Error: missing parameters from request");
                }

                // getTimer is passed to the ThresholdTimer, and its Millis is read after the block
                // ends to fill the response's duration field.
                var getTimer = new ElapsedTimeWrapper();
                string compkey;
                using (new ThresholdTimer(logger, "Retrieving and decrypting compkey", getTimer))
                {
                    compkey = RegistrationService.RetrieveAndDecryptCompkey(applicationKey);
                }

                var response = new GetComputerKeyResponse
                {
                    ComputerKey = compkey,
                    ComputerKeyDecryptionDuration = getTimer.Millis
                };

                logger.Info("Computer key decrypted successfully, sending response back to client");

                await connection.Send(response);
            }
            catch (System.IO.IOException)
            {
                await RpcUtilities.SendErrorResponse<GetComputerKeyResponse>(connection, "Computer key not found", logger);
            }
            catch (Exception ex)
            {
                await RpcUtilities.SendErrorResponse<GetComputerKeyResponse>(connection, ex.Message, logger);
            }
        }
    }
}
