/*
 * Declares the named pipe contracts: a factory that opens client connections or waits for an
 * incoming one, a service offering secure versions of both, the connection with byte reads,
 * writes, drain and raw handle access, and a validator that checks the server at the other end.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Logging;

#region 

using JetBrains.Annotations;

#endregion

namespace ObmeLia.Communication.NamedPipes
{
    public interface INamedPipeConnectionFactory
    {
        [PublicAPI]
        [NotNull]
        [ItemNotNull]
        Task<INamedPipeConnection> ConnectToPipeAsync([NotNull] string pipeName);

        [PublicAPI]
        [NotNull]
        [ItemNotNull]
        Task<INamedPipeConnection> WaitForPipeConnectionAsync(
            [NotNull] string pipeName,
            CancellationToken cancellationToken,
            [CanBeNull] PipeSecurity pipeSecurity);

        /// <summary>
        /// Checks that the peer process is signed by Valnovan or Calranex; the process and certificate services
        /// are passed in rather than held by the factory.
        /// </summary>
        void ValidateConnectionSignedByValnovanOrCalranex(
            int processId,
            [NotNull] string pipeDisplayName,
            IProcessService processService,
            IAuthenticodeCertificateService authenticodeCertificateService,
            ILog logger);
    }

    public interface INamedPipeService
    {
        [NotNull]
        [ItemNotNull]
        Task<INamedPipeConnection> SecureConnectAsync([NotNull] string pipeName);

        Task<INamedPipeConnection> WaitForSecureConnectionAsync(
            [NotNull] string pipeName,
            CancellationToken cancellationToken);
    }

    public interface INamedPipeConnection : IDisposable
    {
        [NotNull]
        PipeStream Pipe
        {
            get;
        }

        /// <summary>
        /// Unlike Pipe this has a public setter, so code holding the connection can assign it after
        /// creation.
        /// </summary>
        [NotNull]
        string ConnectingUserSid
        {
            get;
            set;
        }

        /// <summary>
        /// The argument is a count of bytes even though the result is a string.
        /// </summary>
        [NotNull]
        Task<string> ReadAsync(int numBytes);

        [NotNull]
        Task WriteAsync([NotNull] byte[] buffer);

        void WaitForPipeDrain();

        /// <summary>
        /// Returns the handle as a native-size integer, the same type ValidatePrivilegedServer
        /// takes as pipeHandle.
        /// </summary>
        nint GetRawHandle();
    }

    [PublicAPI]
    public interface IPipeServerIdentityValidator
    {
        /// <summary>
        /// Returns nothing, so a rejected server cannot be reported through a return value.
        /// </summary>
        void ValidatePrivilegedServer(
            nint pipeHandle,
            int serverProcessId,
            [NotNull] string pipeDisplayName);
    }
}
