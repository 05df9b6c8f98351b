namespace ObmeLia.Command
{
    /// <summary>
    /// Tells the application that an update is available; it carries no data.
    /// </summary>
    public class NotifyUpdateCommand : ICommand
    {
        public CommandType Type => CommandType.NotifyUpdate;
    }
}
