/*
 * Authenticates both ends of a named pipe connection before handing it to the caller. On the
 * server side, WaitForSecureConnectionAsync waits for a client and reads the client's process id
 * from the pipe handle. It records that process's user SID on the connection, then accepts the
 * client if its executable passes the publisher signature check, or if it runs as administrator
 * and its signature's common name and file description pair is allow-listed. On the client side,
 * SecureConnectAsync connects, resolves the server process id, lets the injected
 * PipeServerRequirement validate it, and requires the server executable to pass the same signature
 * check. Both methods dispose the connection on failure, so only verified connections reach the
 * caller.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using static ObmeLia.Configuration.Constants;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;

namespace ObmeLia.Communication.NamedPipes
{
    /// <summary>
    /// Subclasses supply the dependencies and can override the allow-list rule or either connect
    /// method.
    /// </summary>
    public abstract class NamedPipeService : INamedPipeService
    {
        private readonly INamedPipeConnectionFactory ConnectionFactory;
        private readonly IWin32Wrapper Win32Wrapper;
        private readonly IAuthenticodeCertificateService AuthenticodeService;
        private readonly IProcessService ProcessService;
        private readonly IProcessInfoService ProcessInfoService;
        private readonly IFilesystemService FilesystemService;
        private readonly ISystemService SystemService;
        /// <summary>
        /// Passed unchanged to the connection factory when waiting for clients; it is not
        /// null-checked here.
        /// </summary>
        private readonly PipeSecurity PipeSecurity;
        private readonly PipeServerRequirement ServerRequirement;
        private static readonly ILog logger = LogManager.GetLogger<NamedPipeService>();

        protected NamedPipeService(
            INamedPipeConnectionFactory connectionFactory,
            IAuthenticodeCertificateService authenticodeService,
            IFilesystemService filesystemService,
            IProcessInfoService processInfoService,
            IProcessService processService,
            ISystemService systemService,
            IWin32Wrapper win32Wrapper,
            PipeServerRequirement serverRequirement,
            PipeSecurity pipeSecurity)
        {
            ConnectionFactory = connectionFactory;
            Win32Wrapper = win32Wrapper;
            AuthenticodeService = authenticodeService;
            ProcessService = processService;
            ProcessInfoService = processInfoService;
            FilesystemService = filesystemService;
            SystemService = systemService;
            PipeSecurity = pipeSecurity;
            // Only the server requirement is null-checked; the other dependencies are stored as
            // given.
            ServerRequirement =
                serverRequirement ?? throw new ArgumentNullException(nameof(serverRequirement));
        }

        /// <summary>
        /// A client passes only when the exact pair of certificate common name and file description
        /// appears in the configured allow list.
        /// </summary>
        protected virtual bool IsClientAllowListed(string commonName, string fileDescription)
        {
            return Constants.NamedPipes.ClientAllowList.Contains((commonName, fileDescription));
        }

        public virtual async Task<INamedPipeConnection> WaitForSecureConnectionAsync(string pipeName,
            CancellationToken cancellationToken)
        {
            // Together with connectionSuccess, this lets the finally block dispose a connection
            // that was opened but failed a later check.
            INamedPipeConnection pipeConnection = null;
            var connectionSuccess = false;
            try
            {
                var connectTask = ConnectionFactory.WaitForPipeConnectionAsync(pipeName,
                    cancellationToken, PipeSecurity);
                pipeConnection = await connectTask;
                var pipeHandle = pipeConnection.GetRawHandle();

                // Without the client's process id there is nothing to verify, so the connection is
                // rejected.
                if (!Win32Wrapper.GetNamedPipeClientProcessId(pipeHandle, out var clientProcessId))
                {
                    throw new UnauthorizedAccessException(
                        $"Incoming connection to {pipeName} not allowed due to inability to validate signature");
                }

                // The process object is disposed when the method returns, after both the SID
                // lookup and the certificate check have used it.
                using var clientProcess = ProcessService.GetProcessById((int)clientProcessId);

                // The SID is assigned before the certificate check, so a connection rejected
                // afterwards still carries it until it is disposed.
                pipeConnection.ConnectingUserSid = ProcessInfoService.GetUserSidFromProcess(clientProcess);

                if (!CheckClientCertificate(clientProcess))
                {
                    throw new UnauthorizedAccessException(
                        $"Incoming connection to {pipeName} not allowed due to invalid signature");
                }

                // Set only after every check passes, so the finally block leaves the connection
                // open and ownership passes to the caller.
                connectionSuccess = true;

                return pipeConnection;
            }
            finally
            {
                if (!connectionSuccess)
                {
                    if (pipeConnection != null)
                    {
                        pipeConnection.Dispose();
                    }
                }
            }
        }

        public virtual async Task<INamedPipeConnection> SecureConnectAsync(string pipeName)
        {
            INamedPipeConnection pipeConnection = null;
            var connectionSuccess = false;
            var pipeHandle = IntPtr.Zero;
            try
            {
                var connectTask = ConnectionFactory.ConnectToPipeAsync(pipeName);
                pipeConnection = await connectTask;
                pipeHandle = pipeConnection.GetRawHandle();

                // If the server's process id cannot be read, its identity cannot be checked, so
                // the connection is refused.
                if (!Win32Wrapper.GetNamedPipeServerProcessId(pipeHandle, out var serverProcessId))
                {
                    throw new UnauthorizedAccessException(
                        $"Connection to {pipeName} not allowed due to inability to validate signature");
                }

                // Check the identity of the server process
                CheckServerIdentity(pipeHandle, (int)serverProcessId, pipeName);

                // The executable path is resolved from the same process id that the server
                // requirement just validated.
                var serverFilePath = ProcessService.GetFilePathFromProcessId((int)serverProcessId);
                if (!CheckServerCertificate(serverFilePath))
                {
                    throw new UnauthorizedAccessException(
                        $"Connection to {pipeName} not allowed due to invalid signature");
                }
                connectionSuccess = true;

                return pipeConnection;
            }
            catch (Exception ex) when (ex is IOException or TimeoutException)
            {
                // Any IOException or TimeoutException raised in the try block, not only during the
                // connect itself, is reported as a timeout. UnauthorizedAccessException from the
                // checks propagates unchanged.
                throw new TimeoutException($"Unable to connect to {pipeName} within the specified timeout period");
            }
            finally
            {
                if (!connectionSuccess)
                {
                    if (pipeConnection != null)
                    {
                        pipeConnection.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: a signed executable is accepted without any administrator check, a
        /// non-administrator with an unsigned executable is rejected, and an administrator must
        /// also pass the certificate allow list.
        /// </summary>
        private bool CheckClientCertificate(IProcess clientProcess)
        {
            var clientFilePath = ProcessService.GetFilePathFromProcess(clientProcess);
            if (IsSignedElveMexProcess(clientFilePath))
            {
                // The client is a signed Valnovan Desktop process
                return true;
            }

            if (!CheckClientIsAdministrator(clientProcess))
            {
                return false;
            }

            return CheckClientAllowListed(clientFilePath);
        }

        /// <summary>
        /// Validate that the server pipe process meets the server requirement
        /// </summary>
        /// <param name="serverProcessId">PID of the process hosting the pipe</param>
        private void CheckServerIdentity(IntPtr pipeHandle, int serverProcessId, string pipeName)
        {
            // The pipe name is tagged for the requirement, e.g. pipe "Foo" is validated as
            // "namedpipe:Foo".
            ServerRequirement.Validate(pipeHandle, serverProcessId, $"namedpipe:{pipeName}");
        }

        /// <summary>
        /// Validate the executable that is hosting the pipe is signed by Valnovan and is the expected
        /// Valnovan executable (and not a renamed Powershell or similar)
        /// </summary>
        private bool CheckServerCertificate(string serverFilePath)
        {
            // This is the same publisher signature check that a client passes first in
            // CheckClientCertificate.
            return IsSignedElveMexProcess(serverFilePath);
        }

        private bool IsSignedElveMexProcess(string processFilePath)
        {
            return AuthenticodeService.IsSignedByValnovanOrCalranex(processFilePath);
        }

        private bool CheckClientIsAdministrator(IProcess clientProcess)
        {
            return ProcessInfoService.IsAdministrator(clientProcess);
        }

        /// <summary>
        /// Check if a caller can connect to a named pipe in the Valnovan Device Health Application, based on the client process path
        /// </summary>
        private bool CheckClientAllowListed(string clientFilePath)
        {
            AuthenticodeCertificateValidationData clientCertificateValidationData = null;

            // The remapping applies only when a 32-bit process on a 64-bit OS cannot find the
            // reported file.
            if (SystemService.Is64BitOperatingSystem())
            {
                // A 32 bit process cannot see the 64 bit System32 directly, so map the path through Sysnative
                if (!ProcessService.Is64BitProcess() && !FilesystemService.FileExists(clientFilePath))
                {
                    try
                    {
                        var windowsDirectory = this.SystemService.GetWindowsDirectory();
                        var system32Dir =
                            System.IO.Path.Combine(windowsDirectory, "System32") + System.IO.Path.DirectorySeparatorChar;

                        // Lower-casing both sides makes the prefix test case-insensitive. With
                        // windows directory C:\Windows, the prefix is "C:\Windows\System32\" (20
                        // characters). C:\Windows\System32\foo.exe therefore becomes
                        // C:\Windows\Sysnative\foo.exe.
                        if (clientFilePath.ToLower().StartsWith(system32Dir.ToLower()))
                        {
                            clientFilePath = System.IO.Path.Combine(windowsDirectory, "Sysnative",
                                clientFilePath.Substring(system32Dir.Length));
                        }
                    }
                    catch (Win32Exception ex)
                    {
                        // If the windows directory cannot be read, the warning is logged and the
                        // unmapped path is used for the certificate check.
                        logger.Warn("Failed to find Sysnative directory", ex);
                    }
                }
            }

            clientCertificateValidationData =
                AuthenticodeService.ExtractCertificateValidationData(clientFilePath, false, true);

            // Missing or invalid certificate data always denies the client; only valid data
            // reaches the allow-list comparison.
            var allowed = clientCertificateValidationData switch
            {
                null => false,
                { } when !clientCertificateValidationData.Valid => false,
                _ => IsClientAllowListed(clientCertificateValidationData.CommonName, clientCertificateValidationData.FileDescription)
            };
            // The null-conditional accesses let this log line run even when no certificate data
            // could be extracted.
            logger.Debug(
                $@"Checking certificate allow list. Signature Check = {clientCertificateValidationData?.SignatureCheckResult}, Common Name = {clientCertificateValidationData?.CommonName}, File Description = {clientCertificateValidationData?.FileDescription}, Allowed = {allowed}");

            return allowed;
        }
    }
}
