using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace ObmeLia.Communication.NamedPipes
{
    /// <summary>
    ///     <para>Provides a client implementation of secure named pipe connections for inter-process communication.</para>
    /// </summary>
    public class NamedPipeClientService : NamedPipeService
    {
        public NamedPipeClientService(
            INamedPipeConnectionFactory connectionFactory,
            Utilities.Services.Certificates.IAuthenticodeCertificateService authenticodeService,
            Utilities.Services.IProcessService processService,
            IWin32Wrapper win32Wrapper, 
            PipeServerRequirement serverRequirement)
            : base(connectionFactory,
                  authenticodeService,
                  null,
                  null,
                  processService,
                  null,
                  win32Wrapper,
                  serverRequirement,
                  null)
        {
        }

        /// <summary>
        /// Accepting connections is a server role; this always throws, whatever the pipe name, and
        /// the token is never observed.
        /// </summary>
        public override Task<INamedPipeConnection> WaitForSecureConnectionAsync(string pipeName, CancellationToken cancellationToken)
        {
            throw NotPipeServerException();
        }

        /// <summary>
        /// Generates an exception for errors related to calling server-side pipe
        /// methods on a client-side pipe service
        /// </summary>
        private static NotSupportedException NotPipeServerException()
        {
            // The message names the server type so callers know which service accepts connections.
            return new NotSupportedException("NamedPipeClientService cannot accept connections; use NamedPipeServerService");
        }
    }
}
