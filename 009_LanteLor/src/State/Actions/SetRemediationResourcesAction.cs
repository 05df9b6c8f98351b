using LanteLor.Models;
using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to signal that the status remediation resources have been determined
    /// </summary>
    public class SetRemediationResourcesAction : IAction
    {
        /// <summary>
        /// The value is stored as given; the action only carries it and does not build or check it.
        /// </summary>
        private RemediationResources _resources;
        /// <summary>
        /// Gets the remediation resources
        /// </summary>
        public RemediationResources RemediationResources
        {
            get { return _resources; }
            private set { _resources = value; }
        }

        /// <summary>
        /// Creates a new action
        /// </summary>
        /// <param name="resources">The remediation resources</param>
        public SetRemediationResourcesAction(RemediationResources resources)
        {
            RemediationResources = resources;
        }
    }
}
