/*
 * Parameterless command whose only content is its CommandType.ConfirmWindowsHello type.
 */
namespace ObmeLia.Command
{
    public class ConfirmWindowsHelloCommand : ICommand
    {
        public CommandType Type => CommandType.ConfirmWindowsHello;
    }
}
