/*
 * Parameterless command whose only content is its CommandType.EnrollAuthenticatorBiometrics type.
 */
namespace ObmeLia.Command
{
    public class EnrollAuthenticatorBiometricsCommand : ICommand
    {
        public CommandType Type => CommandType.EnrollAuthenticatorBiometrics;
    }
}
