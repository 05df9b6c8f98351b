/*
 * Gates enrollment and MFA commands so that only one authenticator flow runs at a time.
 * EnqueueAuthenticatorCommand returns false when the caller should handle the command now, and
 * true when it was held back. DequeueAuthenticatorCommand ends the current flow and hands out the
 * oldest held command, if any.
 */
using System.Collections.Generic;
using ObmeLia.Command;
using ObmeLia.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ObmeLia.DesktopAuthenticator.Services
{
    public class DesktopAuthenticatorCommandQueue : IDesktopAuthenticatorCommandQueue
    {
        readonly Queue<ICommand> _authenticatorCommandQueue = new Queue<ICommand>();

        static readonly ILog _logger = LogManager.GetLogger<DesktopAuthenticatorCommandQueue>();

        private bool _inAuthenticatorFlow;

        // Track what enrollment flow the queue is currently processing
        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        string _activeEnrollmentDakey;

        public ICommand? DequeueAuthenticatorCommand()
        {
            // Clearing the flow state first means a dequeued command starts fresh; with an empty
            // queue the flow still ends and null is returned.
            _activeEnrollmentDakey = null;
            _inAuthenticatorFlow = false;
            if (_authenticatorCommandQueue.Any())
            {
                var command =  _authenticatorCommandQueue.Dequeue();
                _logger.Info($"Dequeing {command.Type}");
                return command;
            }

            return null;
        }

        public bool EnqueueAuthenticatorCommand(ICommand command)
        {
            switch (command)
            {
                case EnrollAuthenticatorCommand enrollCommand when !_inAuthenticatorFlow:
                    _activeEnrollmentDakey = enrollCommand.DesktopAuthenticatorKey;
                    _inAuthenticatorFlow = true;
                    return false;
                case PerformMfaCommand when !_inAuthenticatorFlow:
                    _inAuthenticatorFlow = true;
                    return false;
                // An MFA command whose key matches the enrollment in progress belongs to that
                // flow, so it runs without queuing. With null MfaData, or after a flow started by
                // MFA alone, both sides may be null and still match.
                case PerformMfaCommand mfaCommand when mfaCommand.MfaData?.DesktopAuthenticatorKey == _activeEnrollmentDakey:
                    return false;
                case EnrollAuthenticatorCommand:
                case PerformMfaCommand:
                    _logger.Info($"Queuing {command.Type} since there is an authenticator flow in progress");
                    _authenticatorCommandQueue.Enqueue(command);
                    return true;
                default:
                    return false;
            }
        }
    }
}
