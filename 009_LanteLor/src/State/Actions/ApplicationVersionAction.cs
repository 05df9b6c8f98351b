using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to signal that the management application has changed version
    /// </summary>
    public class ApplicationVersionAction : IAction
    {
        /// <summary>
        /// This is kept as a string and never parsed, so any comparison against RequiredVersion
        /// happens elsewhere.
        /// </summary>
        private string _version;
        /// <summary>
        /// Gets management application version associated with an action
        /// </summary>
        public string ApplicationVersion
        {
            get { return _version; }
            private set { _version = value; }
        }

        /// <summary>
        /// Creates a new action
        /// </summary>
        /// <param name="version">Management application version</param>
        public ApplicationVersionAction(string version)
        {
            ApplicationVersion = version;
        }
    }
}
