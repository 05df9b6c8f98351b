using LanteLor.Models;
using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to set the health status resources
    /// </summary>
    public class SetHealthStatusResourcesAction : IAction
    {
        /// <summary>
        /// This holds the resources object by reference, so any later change to it shows through
        /// this action.
        /// </summary>
        private HealthStatusResources _resources;
        /// <summary>
        /// Gets the health status resources
        /// </summary>
        public HealthStatusResources HealthStatusResources
        {
            get { return _resources; }
            private set { _resources = value; }
        }

        /// <summary>
        /// Creates a new action
        /// </summary>
        /// <param name="resources">Health status resources</param>
        public SetHealthStatusResourcesAction(HealthStatusResources resources)
        {
            HealthStatusResources = resources;
        }
    }
}
