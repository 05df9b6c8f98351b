/*
 * Gives a named-pipe endpoint that can either serve or connect as a client. Listen hands this
 * endpoint and its services to a listener. Connect opens the pipe and asks Windows for the
 * server's process id. It checks that process against the server requirement and then its
 * signature, and only then wraps the pipe in a messaging connection. Until that wrapper exists,
 * this method owns the raw pipe connection and disposes it on any failure.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;

namespace ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessagingNamedPipes
{
    public class TrustedPeerEndpointNameNamedPipes: ITrustedPeerEndpointName
    {
        /// <summary>
        /// Public together with PipeName, because Listen passes this whole endpoint to the listener
        /// rather than single values.
        /// </summary>
        public readonly PipeSecurity PipeSecurity;
        public readonly string PipeName;
        private readonly IWin32Wrapper _win32Wrapper;
        private readonly IProcessService _processService;
        private readonly IAuthenticodeCertificateService _authenticodeCertificateService;
        private readonly ISerializeService _serializeService;
        /// <summary>
        /// Extra per-connection check that Connect runs on the pipe handle and server process id,
        /// before the signature check.
        /// </summary>
        private readonly PipeServerRequirement _serverRequirement;
        private static readonly ILog Logger = LogManager.GetLogger<TrustedPeerEndpointNameNamedPipes>();

        public TrustedPeerEndpointNameNamedPipes(
            string pipeName,
            PipeSecurity pipeSecurity,
            IWin32Wrapper win32Wrapper,
            IProcessService processService,
            IAuthenticodeCertificateService authenticodeCertificateService,
            ISerializeService serializeService,
            PipeServerRequirement serverRequirement)
        {
            this.PipeName = pipeName;
            this.PipeSecurity = pipeSecurity;
            this._win32Wrapper = win32Wrapper;
            this._processService = processService;
            this._authenticodeCertificateService = authenticodeCertificateService;
            this._serializeService = serializeService;
            this._serverRequirement = serverRequirement;
        }

        public ITrustedPeerMessagingListener Listen()
        {
            return new TrustedPeerMessageListenerNamedPipes(this, _win32Wrapper, _processService, _authenticodeCertificateService, _serializeService);
        }

        /// <summary>
        /// Client side: all checks run on the server end of the pipe, so a mismatched server fails
        /// the call instead of yielding a connection.
        /// </summary>
        public async Task<ITrustedPeerMessagingConnection> Connect()
        {
            NamedPipeConnectionFactory factory = null;
            NamedPipes.INamedPipeConnection clientConnection = null;
            try
            {
                factory = new NamedPipeConnectionFactory();
                clientConnection = await factory.ConnectToPipeAsync(this.PipeName);
                var handle = clientConnection.GetRawHandle();
                long serverProcessId;
                // Without a server process id there is nothing to validate, so the connect is
                // refused; the finally block still disposes the open pipe.
                if (!this._win32Wrapper.GetNamedPipeServerProcessId(handle, out serverProcessId))
                {
                    throw new System.UnauthorizedAccessException($"Connecting to Named Pipe server {this.DisplayName()} not allowed due to inability to validate signature");
                }
                // The id arrives as a long and is cast to int for both validators.
                _serverRequirement.Validate(handle, (int)serverProcessId, DisplayName());
                factory.ValidateConnectionSignedByValnovanOrCalranex((int)serverProcessId, this.DisplayName(), this._processService, this._authenticodeCertificateService, Logger);
                var connection = new TrustedPeerMessagingConnectionNamedPipes(clientConnection, this._serializeService);
                // Reset so connection doesn't get Disposed
                clientConnection = null;
                return connection;
            }
            finally
            {
                // Reached with a non-null connection only when an await, lookup, validation or the
                // wrapper constructor threw, so a rejected server never leaves an open pipe
                // behind.
                if (clientConnection != null)
                {
                    clientConnection.Dispose();
                }

            }
        }

        /// <summary>
        /// Used in error messages and validation calls; for example, pipe "abc" gives
        /// "namedpipe:abc".
        /// </summary>
        public string DisplayName()
        {
            return $"namedpipe:{this.PipeName}";
        }
    }
}
