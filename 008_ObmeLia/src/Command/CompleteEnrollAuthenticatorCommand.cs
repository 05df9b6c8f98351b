/*
 * Command for completing authenticator enrollment, carrying a ContinueToAccountLinked flag that is
 * set at construction and can be changed later through its public setter.
 */
namespace ObmeLia.Command
{
    public class CompleteEnrollAuthenticatorCommand : ICommand
    {
        public CompleteEnrollAuthenticatorCommand(bool continueToAccountLinked)
        {
            ContinueToAccountLinked = continueToAccountLinked;
        }

        public CommandType Type => CommandType.CompleteEnrollAuthenticator;

        public bool ContinueToAccountLinked { get; set; }
    }
}
