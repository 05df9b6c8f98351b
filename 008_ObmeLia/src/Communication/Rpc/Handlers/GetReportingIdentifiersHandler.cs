using System;
using System.IO;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.DesktopAuthenticator.Services;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc.Handlers
{
    /// <summary>
    /// Returns the decrypted computer key of an akey and, when a ukey is given, the decrypted
    /// desktop authenticator key of the akey/ukey pair, each with how long decryption took.
    /// </summary>
    public class GetReportingIdentifiersHandler : IRpcHandler
    {
        private static readonly ILog logger = LogManager.GetLogger<GetReportingIdentifiersHandler>();

        private readonly IRegistrationService RegistrationService;
        private readonly IDesktopAuthenticatorEncryptionService DesktopAuthenticatorEncryptionService;

        public GetReportingIdentifiersHandler(IRegistrationService registrationService, IDesktopAuthenticatorEncryptionService desktopAuthenticatorEncryptionService)
        {
            RegistrationService = registrationService;
            DesktopAuthenticatorEncryptionService = desktopAuthenticatorEncryptionService;
        }

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                var request = await connection.Receive<GetReportingIdentifiersRequest>();

                // One timer serves both ThresholdTimer blocks; each duration is read right after
                // its own block closes.
                var timer = new ElapsedTimeWrapper();
                var response = new GetReportingIdentifiersResponse();
                using (new ThresholdTimer(logger, MetricKeys.CompkeyDecryption.Label, timer))
                {
                    // An IOException here means no computer key, and the outer catch replies with
                    // "Computer key not found" instead of a partial response.
                    response.ComputerKey = RegistrationService.RetrieveAndDecryptCompkey(request.ApplicationKey);
                }
                response.ComputerKeyDecryptionDuration = timer.Millis;

                // The ukey is optional: without it only the computer key is returned.
                if (!string.IsNullOrEmpty(request.UserKey))
                {
                    try
                    {
                        using (new ThresholdTimer(logger, MetricKeys.DakeyDecryption.Label, timer))
                        {
                            response.DesktopAuthenticatorKey = DesktopAuthenticatorEncryptionService.DecryptAndRetrieveAuthenticatorKey(request.ApplicationKey, request.UserKey);
                        }
                        // Set only when decryption succeeded; the suppressed IOException leaves
                        // both the key and its duration unset.
                        response.DakeyDecryptionDuration = timer.Millis;
                    }
                    catch (IOException)
                    {
                        // Suppress it, because the user may have no authenticator key stored
                    }
                }

                logger.Info("Reporting identifiers decrypted successfully, sending response back to client");
                await connection.Send(response);
            }
            catch (IOException)
            {
                // Any IOException that gets out of the inner catch, including one from Receive or
                // Send, is reported as a missing computer key.
                await RpcUtilities.SendErrorResponse<GetReportingIdentifiersResponse>(connection, "Computer key not found", logger);
            }
            catch (Exception ex)
            {
                // Any other failure sends its own message to the client as the error text.
                await RpcUtilities.SendErrorResponse<GetReportingIdentifiersResponse>(connection, ex.Message, logger);
            }
        }
    }
}
