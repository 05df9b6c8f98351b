/*
 * Command of type EnableWindowsHello that carries a remediation source and optional authenticator
 * MFA data. Both values are fixed at construction by private setters.
 */
#region

using ObmeLia.DesktopAuthenticator.Models;

#endregion

namespace ObmeLia.Command
{
    public class EnableWindowsHelloRemediationCommand : ICommand
    {
        public EnableWindowsHelloRemediationCommand(Configuration.Constants.DesktopAuthenticator.RemediationSource remediationSource,
                                                    AuthenticatorMfaData mfaData = null)
        {
            RemediationSource = remediationSource;
            // MfaData stays null when the caller omits the optional argument, so readers must
            // handle a missing value.
            MfaData = mfaData;
        }

        public CommandType Type => CommandType.EnableWindowsHello;

        public Configuration.Constants.DesktopAuthenticator.RemediationSource RemediationSource { get; private set; }

        public AuthenticatorMfaData MfaData { get; private set; }
    }
}
