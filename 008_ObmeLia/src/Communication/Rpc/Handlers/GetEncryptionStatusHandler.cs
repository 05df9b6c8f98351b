/*
 * Answers an RPC request for encryption status by reading the request, asking the injected
 * encryption state service, and sending back either its enabled and supported flags or an error
 * message, so every handled call ends with a response of the same type.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc.Handlers
{
    public class GetEncryptionStatusHandler : IRpcHandler
    {
        private static readonly ILog _logger = LogManager.GetLogger<GetEncryptionStatusHandler>();
        private readonly IEncryptionStateService _encryptionStatusService;

        public GetEncryptionStatusHandler(IEncryptionStateService encryptionStatusService)
        {
            _encryptionStatusService = encryptionStatusService;
        }

        public async Task Handle(IRpcConnection connection)  
        {
            try
            {
                // The request body is only read and never used; an ArgumentException here is
                // reported as missing parameters and ends the call before the service is queried.
                await connection.Receive<GetEncryptionStatusRequest>();
            }
            catch (ArgumentException)
            {
                await RpcUtilities.SendErrorResponse<GetEncryptionStatusResponse>(connection, "Error: missing parameters from request", _logger);
                return;
            }

            try
            {
                var encryptionStatus = await _encryptionStatusService.GetEncryptionStatus();

                GetEncryptionStatusResponse response;
                // A null status still gets a normal send, carrying only an ErrorMessage and
                // default flag values.
                if (encryptionStatus != null)
                {
                    response = new GetEncryptionStatusResponse
                    {
                        IsEnabled = encryptionStatus.IsEnabled,
                        IsSupported = encryptionStatus.IsSupported
                    };
                }
                else
                {
                    response = new GetEncryptionStatusResponse
                    {
                        ErrorMessage = "WMI based encryption detection failed to retrieve a value."
                    };
                }

                await connection.Send(response);
            }
            catch (Exception ex)
            {
                // Any failure in the lookup or the send is reported to the caller with the
                // exception's message.
                await RpcUtilities.SendErrorResponse<GetEncryptionStatusResponse>(connection, ex.Message, _logger);
            }
        }
    }
}
