/*
 * Answers an RPC that deletes the stored keys for one application key and user key pair. It reads
 * the request and rejects it if either key is null, empty or whitespace. It then asks the
 * registration service to remove the keys and replies with DidSucceed set to true. Any exception
 * along the way, including that rejection, becomes an error response with DidSucceed set to false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc.Handlers
{
    internal class CleanupRegistrationDataHandler : IRpcHandler
    {
        private static ILog logger = LogManager.GetLogger<CleanupRegistrationDataHandler>();

        private readonly IRegistrationService registrationService;

        public CleanupRegistrationDataHandler(IRegistrationService registrationService)
        {
            this.registrationService = registrationService;
        }

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                var cleanupRequest = await connection.Receive<CleanupRegistrationDataRequest>();
                var applicationKey = cleanupRequest.ApplicationKey;
                var userKey = cleanupRequest.UserKey;

                // Whitespace alone counts as missing here, so an akey of "abc" with a ukey of "  "
                // is rejected.
                if (new string[] { applicationKey, userKey }.Any(field => string.IsNullOrWhiteSpace(field)))
                {
                    throw new ArgumentException("Missing parameters from request");
                }

                logger.Info("Removing stored keys for key pair " + LoggingUtilities.Redact(applicationKey) + "/" + LoggingUtilities.Redact(userKey));

                registrationService.RemoveKeys(applicationKey, userKey);

                logger.Info("Keys succesfully removed. sending success response to client");

                var response = new CleanupRegistrationDataResponse
                {
                    DidSucceed = true
                };
                await connection.Send(response);
            }
            catch (Exception ex)
            {
                // The exception message goes to the shared helper, and the callback marks the
                // response it is given as failed before returning it.
                await RpcUtilities.SendErrorResponse<CleanupRegistrationDataResponse>(connection, ex.Message, logger, (response) =>
                {
                    response.DidSucceed = false;
                    return response;
                });
            }
        }
    }
}
