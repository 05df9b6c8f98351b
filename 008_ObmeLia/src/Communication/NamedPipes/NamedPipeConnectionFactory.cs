/*
 * Opens local named-pipe connections from either side and checks a peer process's Authenticode
 * signature. A client joins an existing pipe within a time limit. A server creates one new pipe
 * instance with the given ACL and waits for a client. Both wrap the connected stream in a
 * NamedPipeConnection. The signature check throws rather than returning a result.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;

namespace ObmeLia.Communication.NamedPipes
{
    /// <summary>
    /// A Wrapper around creation/retrieval of <see cref="INamedPipeConnection"/>s
    /// </summary>
    public class NamedPipeConnectionFactory : INamedPipeConnectionFactory
    {
        public async Task<INamedPipeConnection> ConnectToPipeAsync(string pipeName)
        {
            var client = new NamedPipeClientStream(
                ".",
                pipeName,
                PipeDirection.InOut,
                PipeOptions.Asynchronous
            );

            // The timeout is in milliseconds, so this throws TimeoutException if no server
            // instance accepts the connection within two seconds.
            await client.ConnectAsync(2000);
            return new NamedPipeConnection(client);
        }

        public async Task<INamedPipeConnection> WaitForPipeConnectionAsync(string pipeName, CancellationToken cancellationToken, PipeSecurity pipeSecurity)
        {
            // MaxAllowedServerInstances lets several instances with this name exist at once, so
            // each call can add one more listener, and zero buffer sizes leave sizing to the
            // system.
            var server = NamedPipeServerStreamAcl.Create(
                pipeName,
                PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous,
                0,
                0,
                pipeSecurity
            );
            try
            {
                await server.WaitForConnectionAsync(cancellationToken);
            }
            catch
            {
                // On cancellation or failure, disposing frees the instance that never connected,
                // and the bare throw rethrows the original exception with its stack trace.
                server.Dispose();
                throw;
            }

            return new NamedPipeConnection(server);
        }

        public void ValidateConnectionSignedByValnovanOrCalranex(int processId, string pipeDisplayName, IProcessService processService, IAuthenticodeCertificateService authenticodeCertificateService, ILog logger)
        {
            var processFilePath = processService.GetFilePathFromProcessId(processId);

            if (!authenticodeCertificateService.IsSignedByValnovanOrCalranex(processFilePath))
            {
                throw new UnauthorizedAccessException("Connection to " + pipeDisplayName + " not allowed due to invalid signature");
            }
        }
    }
}
