/*
 * Carries an exception as a HandleError command; Exception stays null until set.
 */
namespace ObmeLia.Command
{
    using System;

    public class HandleErrorCommand : ICommand
    {
        public CommandType Type => CommandType.HandleError;

        public Exception Exception { get; set; } = null;
    }
}
