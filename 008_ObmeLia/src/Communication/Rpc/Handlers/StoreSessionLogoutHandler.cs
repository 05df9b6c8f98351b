/*
 * Handles one RPC request by receiving session logout data, storing it through the injected
 * storage service and replying with a success response. Any exception while receiving, storing or
 * sending is caught and answered instead with an error response marked as failed.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc.Handlers
{
    public class StoreSessionLogoutHandler : IRpcHandler
    {
        private readonly ISessionLogoutStorageService SessionLogoutService;
        private static readonly ILog logger = LogManager.GetLogger<StoreSessionLogoutHandler>();

        public StoreSessionLogoutHandler(ISessionLogoutStorageService sessionLogoutService)
        {
            SessionLogoutService = sessionLogoutService;
        }

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                // The request payload is read first, so both the log line and the store step
                // depend on it arriving.
                var sessionLogoutData = await connection.Receive<DesktopSessions.SessionLogoutData>();

                // Both keys pass through redaction so the log never records them in full.
                logger.Info("Storing logout data for " +
                    LoggingUtilities.Redact(sessionLogoutData.Akey) + "/" +
                    LoggingUtilities.Redact(sessionLogoutData.Ukey));

                SessionLogoutService.StoreLogoutParameters(sessionLogoutData);

                var response = new StoreSessionLogoutResponse
                {
                    DidSucceed = true
                };

                logger.Info("Logout data successfully stored");

                // The success reply goes out only after storing returned without throwing.
                await connection.Send(response);
            }
            catch (Exception e)
            {
                // The exception message is forwarded, and the callback sets DidSucceed to false on
                // the response object it is given.
                await RpcUtilities.SendErrorResponse<StoreSessionLogoutResponse>(connection, e.Message, logger,
                    (response) =>
                    {
                        response.DidSucceed = false;

                        return response;
                    });
            }
        }
    }
}
