/*
 * Declares a queue that takes in and hands back authenticator commands.
 */
using ObmeLia.Command;

namespace ObmeLia.DesktopAuthenticator.Services
{
    public interface IDesktopAuthenticatorCommandQueue
    {
        bool EnqueueAuthenticatorCommand(ICommand command);
        ICommand DequeueAuthenticatorCommand();
    }
}
