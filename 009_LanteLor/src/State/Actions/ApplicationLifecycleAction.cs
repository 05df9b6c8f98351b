using ObmeLia.Enums;
using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to signal a management application lifecycle change
    /// </summary>
    public class ApplicationLifecycleAction : IAction
    {
        /// <summary>
        /// The state is fixed at construction, so every lifecycle change is sent as a new action.
        /// </summary>
        private ApplicationState _appState;
        /// <summary>
        /// Gets management application state
        /// </summary>
        public ApplicationState ApplicationState
        {
            get { return _appState; }
            private set { _appState = value; }
        }

        /// <summary>
        /// Creates a new action
        /// </summary>
        /// <param name="applicationState">Management application state</param>
        public ApplicationLifecycleAction(ApplicationState applicationState)
        {
            ApplicationState = applicationState;
        }
    }
}
