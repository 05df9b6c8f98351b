/*
 * Parameterless command whose only content is its CommandType.CancelEnrollAuthenticator type.
 */
namespace ObmeLia.Command
{
    public class CancelEnrollAuthenticatorCommand : ICommand
    {
        public CommandType Type => CommandType.CancelEnrollAuthenticator;
    }
}
