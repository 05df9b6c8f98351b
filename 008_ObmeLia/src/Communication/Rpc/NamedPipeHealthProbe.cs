/*
 * Checks whether the RPC pipe answers by connecting with the pipe_health name, sending a
 * PipeHealthRequest through an RpcConnection wrapper and reading back a PipeHealthResponse. Every
 * failure, including cancellation, is logged and reported as false instead of being thrown.
 * Cancellation works by disposing the connection, which breaks any pending send or receive.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Communication.Rpc.Messages;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.Rpc
{
    /// <summary>
    /// Performs a health-check round-trip over the async RPC pipe by sending a
    /// pipe_health request and validating the response.
    /// </summary>
    public class NamedPipeHealthProbe : INamedPipeHealthProbe
    {
        private static readonly ILog _logger = LogManager.GetLogger<NamedPipeHealthProbe>();
        private readonly INamedPipeConnectionFactory _connectionFactory;
        private readonly ISerializeService _serializeService;

        public NamedPipeHealthProbe(INamedPipeConnectionFactory connectionFactory, ISerializeService serializeService)
        {
            _connectionFactory = connectionFactory;
            _serializeService = serializeService;
        }

        /// <inheritdoc />
        public async Task<bool> CheckHealthAsync(CancellationToken cancellationToken)
        {
            // The connection is declared outside the try so the finally block can dispose it. It
            // stays null if the connect call throws.
            INamedPipeConnection connection = null;
            try
            {
                connection = await _connectionFactory.ConnectToPipeAsync("com.melmerex.dha.pipe_health").ConfigureAwait(false);
                // The registration disposes the connection when the token fires, which aborts
                // pending I/O. Whatever exception that causes is caught below. Leaving the using
                // removes the registration before the finally block runs.
                using (cancellationToken.Register(() => connection.Dispose()))
                {
                    var connectionWrapper = new RpcConnection(connection, _serializeService);
                    await connectionWrapper.Send(new PipeHealthRequest()).ConfigureAwait(false);
                    var response = await connectionWrapper.Receive<PipeHealthResponse>().ConfigureAwait(false);
                    // This turns a cancellation that races with a completed receive into
                    // OperationCanceledException, so the result is false, not a stale success.
                    cancellationToken.ThrowIfCancellationRequested();
                    // Returns false when the response is null or Healthy is not true.
                    return response?.Healthy == true;
                }
            }
            catch (Exception e) when (e is TimeoutException || e is System.IO.IOException || e is OperationCanceledException)
            {
                // Expected failures when the service isn't registered or the pipe isn't available
                _logger.Warn("Named pipe health probe failed", e);
                // Timeouts, I/O errors and cancellation are logged only as warnings.
                return false;
            }
            catch (Exception e)
            {
                // Unexpected failures — still report the pipe as unhealthy
                _logger.Error("Unexpected error during named pipe health probe", e);
                // Every other exception type is logged as an error.
                return false;
            }
            finally
            {
                connection?.Dispose();
            }
        }
    }
}
