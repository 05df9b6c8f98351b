/*
 * Describes a request to close the app, naming the calling process, the retry interval in
 * milliseconds and the state to enter, Quitting unless given.
 */
using ObmeLia.Configuration;
using ObmeLia.Enums;

namespace ObmeLia.Command
{
    public class CloseAppCommand : ICommand
    {
        public CommandType Type => CommandType.CloseApp;
        public string CallingProcessFileName { get; private set; }
        public int CloseCommandInterval { get; private set; }
        public ApplicationState ApplicationState { get; private set; }

        public CloseAppCommand(string callingProcessFileName, long? closeCommandInterval = null, ApplicationState applicationState = ApplicationState.Quitting)
        {
            CallingProcessFileName = callingProcessFileName;
            // A null interval falls back to Constants.CloseAppRetry.IntervalInMillis; any value is
            // narrowed from long to int.
            CloseCommandInterval = (int) (closeCommandInterval ?? Constants.CloseAppRetry.IntervalInMillis);
            ApplicationState = applicationState;
        }
    }
}
