using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to signal that the user has entered a device name
    /// </summary>
    public class DeviceNameAction : IAction
    {
        /// <summary>
        /// This holds the name exactly as entered, with no trimming or validation.
        /// </summary>
        private string _name;
        /// <summary>
        /// Gets device name
        /// </summary>
        public string DeviceName
        {
            get { return _name;}
            private set { _name = value; }
        }

        /// <summary>
        /// Create a new action
        /// </summary>
        /// <param name="name">Device name</param>
        public DeviceNameAction(string name)
        {
            DeviceName = name;
        }
    }
}
