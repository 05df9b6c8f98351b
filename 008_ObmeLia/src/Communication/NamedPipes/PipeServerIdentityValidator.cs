using System;
using System.Collections.Concurrent;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.NamedPipes
{
    /// <summary>
    /// Inspects the connected server process of a client named pipe.
    /// </summary>
    public class PipeServerIdentityValidator : IPipeServerIdentityValidator
    {
        /// <summary>
        /// The session the privileged service runs in &mdash; session 0, the non-interactive
        /// services session.
        /// </summary>
        private const uint ServiceSessionId = 0;

        private readonly IProcessService _processService;
        private readonly IWin32Wrapper _win32Wrapper;
        private static readonly ILog Logger = LogManager.GetLogger<PipeServerIdentityValidator>();

        /// <summary>
        /// Keyed by reason code. Static, so it is shared by every instance and each code reports
        /// only once per process. The byte value is unused; the dictionary serves as a concurrent
        /// set.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte> ReportedRejections = new ConcurrentDictionary<string, byte>();
        /// <summary>
        /// Keyed by pipe display name, so each pipe reports a non-LocalSystem server at most once
        /// per process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte> ReportedNonLocalSystemServers = new ConcurrentDictionary<string, byte>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PipeServerIdentityValidator" /> class.
        /// </summary>
        /// <param name="processService">Working with processes.</param>
        /// <param name="win32Wrapper">Used to work with Win32 APIs.</param>
        public PipeServerIdentityValidator(IProcessService processService, IWin32Wrapper win32Wrapper)
        {
            _processService = processService ?? throw new ArgumentNullException(nameof(processService));
            _win32Wrapper = win32Wrapper ?? throw new ArgumentNullException(nameof(win32Wrapper));
        }

        /// <summary>
        /// Validates a pipe server against a requirement that it be the privileged service running
        /// with administrative rights in session 0, reporting one that isn't LocalSystem.
        /// </summary>
        public void ValidatePrivilegedServer(IntPtr pipeHandle, int serverProcessId, string pipeDisplayName)
        {
            // If the session cannot be read, the connection is refused. Reject always throws; the
            // return only makes the flow visible to the compiler.
            if (!_win32Wrapper.GetNamedPipeServerSessionId(pipeHandle, out var sessionId))
            {
                Reject(pipeDisplayName, "SessionIdUnavailable", "unable to determine the pipe server's session");
                return;
            }

            //Checked before the account, so that a service run in the wrong session is reported as
            //such rather than as being the wrong account.
            if (sessionId != ServiceSessionId)
            {
                Reject(
                    pipeDisplayName,
                    "NotSessionZero",
                    $"pipe server (pid {serverProcessId}) is running in session {sessionId}, not session {ServiceSessionId}");
                return;
            }

            // A null result means the token could not be read, and the connection is refused.
            var serverIdentity = _processService.GetProcessTokenIdentity(serverProcessId);

            if (serverIdentity is null)
            {
                Reject(
                    pipeDisplayName,
                    "TokenUnreadable",
                    $"unable to read the token of pipe server pid {serverProcessId}");
            }
            else if (!ServicePrivilegeCheck.HasAdministrativeRights(serverIdentity))
            {
                Logger.Warn($"Pipe server pid {serverProcessId} on {pipeDisplayName} is running as {serverIdentity.UserSid}");
                Reject(
                    pipeDisplayName,
                    "NotPrivileged",
                    $"pipe server (pid {serverProcessId}) is not running as LocalSystem or an administrator");
            }
            else if (!ServicePrivilegeCheck.IsLocalSystem(serverIdentity))
            {
                // An administrative account other than LocalSystem is still accepted. It is only
                // reported, and no exception is thrown.
                ReportNonLocalSystemServer(pipeDisplayName);
            }
        }

        /// <summary>
        /// Reports, at most once, that the service was found with administrative rights outside
        /// LocalSystem.
        /// </summary>
        private static void ReportNonLocalSystemServer(string pipeDisplayName)
        {
            // TryAdd succeeds for exactly one caller per key, even when connects race, so only
            // that caller reports.
            if (ReportedNonLocalSystemServers.TryAdd(pipeDisplayName, 0))
            {
                Logger.WarnAndReport(
                    $"Pipe server on {pipeDisplayName} is running with admin rights under an account other than LocalSystem");
            }
        }

        /// <summary>
        /// Logs a finding and throws.
        /// </summary>
        private static void Reject(string pipeDisplayName, string reasonCode, string detail)
        {
            // Every path through this method ends in the throw below. Only the first rejection per
            // reason code is escalated with ErrorAndReport; later ones are plain errors.
            var message = $"Connection to {pipeDisplayName} not allowed: server is not a privileged service ({reasonCode}: {detail})";

            //Reported once per reason per process rather than on every connect attempt.
            if (ReportedRejections.TryAdd(reasonCode, 0))
            {
                Logger.ErrorAndReport(message);
            }
            else
            {
                Logger.Error(message);
            }

            throw new UnauthorizedAccessException(message);
        }
    }
}
