namespace ObmeLia.Command
{
    /// <summary>
    /// Tells the app that the enrollment in progress timed out, so it moves on to the next
    /// authenticator command.
    /// </summary>
    public class ProcessAuthenticatorTimeoutCommand : ICommand
    {
        public CommandType Type => CommandType.ProcessAuthenticatorTimeout;
    }
}
