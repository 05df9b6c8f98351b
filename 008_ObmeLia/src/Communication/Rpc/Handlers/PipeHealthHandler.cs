using System;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;

namespace ObmeLia.Communication.Rpc.Handlers
{
    /// <summary>
    /// Answers the pipe-health watchdog: a reply at all shows that the RPC pipes are served.
    /// </summary>
    internal class PipeHealthHandler : IRpcHandler
    {
        private static readonly ILog _logger = LogManager.GetLogger<PipeHealthHandler>();

        public async Task Handle(IRpcConnection connection)
        {
            try
            {
                await connection.Receive<PipeHealthRequest>();
                await connection.Send(new PipeHealthResponse { Healthy = true });
            }
            catch (Exception ex)
            {
                await RpcUtilities.SendErrorResponse<PipeHealthResponse>(connection, ex.Message, _logger);
            }
        }
    }
}
