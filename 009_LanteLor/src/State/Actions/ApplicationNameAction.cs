using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to signal that the management application name has changed
    /// </summary>
    public class ApplicationNameAction : IAction
    {
        /// <summary>
        /// The private setter means that a later name change needs a new action, not a change to
        /// this one.
        /// </summary>
        private string _name;
        /// <summary>
        /// Gets management application name associated with an action
        /// </summary>
        public string ApplicationName
        {
            get { return _name; }
            private set { _name = value; }
        }

        /// <summary>
        /// Creates a new action
        /// </summary>
        /// <param name="name">Management application name</param>
        public ApplicationNameAction(string name)
        {
            ApplicationName = name;
        }
    }
}
