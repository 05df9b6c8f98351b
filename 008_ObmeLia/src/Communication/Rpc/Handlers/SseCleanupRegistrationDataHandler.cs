using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using System;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Rpc.Handlers
{
    /// <summary>
    /// Handles one cleanup request per connection: receives the device id and organization id,
    /// removes the stored keys and device id, and always answers with a response whose DidSucceed
    /// reports the outcome.
    /// </summary>
    class SseCleanupRegistrationDataHandler : IRpcHandler
    {

        private readonly IRegistrationService registrationService;

        private static ILog logger = LogManager.GetLogger<SseCleanupRegistrationDataHandler>();


        /// <summary>
        /// Takes in a ZTNA device id string and an organization ID, which together identify a public-private keypair created at registration.
        /// Deletes the stored keys and device id for them and sends a success boolean.
        /// </summary>

        public SseCleanupRegistrationDataHandler(IRegistrationService registrationService)
        {
            this.registrationService = registrationService;
        }

        /// <summary>
        /// A task that handles receiving the key pair identifiers and
        /// removing the stored registration data.
        /// </summary>
       
        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                var request = await connection.Receive<SseCleanupRegistrationDataRequest>();
                var ztnaDeviceId = request.ZtnaDeviceId;
                var orgId = request.OrgId;

                // An organization id of zero counts as missing, as does a null, empty or
                // whitespace-only device id; throwing here sends the client a failure response
                // instead of removing anything.
                if (string.IsNullOrWhiteSpace(ztnaDeviceId) || orgId == 0)
                {
                    throw new ArgumentException("Missing parameters from request");
                }
                else
                {
                    logger.Info("Removing stored keys for key pair " + LoggingUtilities.Redact(ztnaDeviceId) + "/" + LoggingUtilities.Redact(orgId.ToString()));
                    // The keys are removed before the device id, so if key removal throws, the
                    // device id is left in place and the client gets a failure response.
                    registrationService.RemoveSSEComputerKeys(ztnaDeviceId, orgId);
                    registrationService.RemoveSSEValnovanDeviceId(ztnaDeviceId, orgId);
                    logger.Info("Keys succesfully removed. sending success response to client");

                    var response = new SseCleanupRegistrationDataResponse()
                    {
                       
                        DidSucceed = true
                    };

                    await connection.Send(response);
                }
                
            }
            catch (Exception ex)
            {
                // Any failure, including a bad request or a failed receive, is reported back with
                // DidSucceed false and the exception message.
                await RpcUtilities.SendErrorResponse(connection, ex.Message, logger,
                    (SseCleanupRegistrationDataResponse response) =>
                    {
                        response.DidSucceed = false;
                        return response;
                    });
            }
        }
    }
}
