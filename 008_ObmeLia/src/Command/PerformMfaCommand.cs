using ObmeLia.DesktopAuthenticator.Models;

namespace ObmeLia.Command
{
    /// <summary>
    /// Asks the user to approve or deny an MFA request on this device.
    /// </summary>
    public class PerformMfaCommand : ICommand
    {
        public PerformMfaCommand(AuthenticatorMfaData mfaData)
        {
            MfaData = mfaData;
        }

        public CommandType Type => CommandType.PerformMfa;

        public AuthenticatorMfaData MfaData { get; }
    }
}
