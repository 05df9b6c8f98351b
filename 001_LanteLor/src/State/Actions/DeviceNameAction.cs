/*
 * Sets AppState.DeviceName; health check results also overwrite that value.
 */
using Redux;

namespace LanteLor.State.Actions
{
	public class DeviceNameAction : IAction
	{
		public string DeviceName { get; private set; }

		public DeviceNameAction(string name)
		{
			DeviceName = name;
		}
	}
}
