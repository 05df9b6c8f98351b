using ObmeLia.DesktopAuthenticator.Models;

namespace ObmeLia.Command
{
    /// <summary>
    /// Tells the app that an MFA request was answered, and with which response.
    /// </summary>
    public class MfaCompletedCommand : ICommand
    {
        public CommandType Type => CommandType.MfaCompleted;

        public MfaResponse Response { get; set; }
    }
}
