using ObmeLia.Enums;
using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to propagate a failed attempt to start the application
    /// </summary>
    public class CloseApplicationAction : IAction
    {
        /// <summary>
        /// This count is stored exactly as the caller passes it, with no lower limit, so zero or a
        /// negative value reaches the reducer unchanged.
        /// </summary>
        private int _numberOfAttempts;
        /// <summary>
        /// Gets number of attempts currently
        /// </summary>
        public int NumberOfAttempts
        {
            get { return _numberOfAttempts; }
            private set { _numberOfAttempts = value; }
        }

        /// <summary>
        /// Every close action carries a lifecycle state, so a reducer can handle a close the same
        /// way it handles a lifecycle change.
        /// </summary>
        private ApplicationState _appState;
        /// <summary>
        /// Gets application state
        /// </summary>
        public ApplicationState ApplicationState
        {
            get { return _appState; }
            private set { _appState = value; }
        }

        /// <summary>
        /// Creates a new action
        /// </summary>
        /// <param name="numberOfAttempts">Number of attempts</param>
        public CloseApplicationAction(int numberOfAttempts, ApplicationState applicationState = ApplicationState.Restarting)
        {
            NumberOfAttempts = numberOfAttempts;
            ApplicationState = applicationState;
        }
    }
}
