using ObmeLia.Health;
using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to signal that the health of the device has been checked
    /// </summary>
    public class HealthCheckAction : IAction
    {
        /// <summary>
        /// The setter is private and is called only from the constructor, so the data is fixed once
        /// the action is dispatched.
        /// </summary>
        private IHealthCheckData _data;
        /// <summary>
        /// Gets health data
        /// </summary>
        public IHealthCheckData Data
        {
            get { return _data; }
            private set { _data = value; }
        }

        /// <summary>
        /// Creates a new action
        /// </summary>
        /// <param name="data">Health check data associated with this action</param>
        public HealthCheckAction(IHealthCheckData data)
        {
            Data = data;
        }
    }
}
