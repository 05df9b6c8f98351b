/*
 * Redux action carrying a version string that the reducer stores as AppState.ApplicationVersion.
 */
using Redux;

namespace LanteLor.State.Actions
{
	public class ApplicationVersionAction : IAction
	{
		public string ApplicationVersion { get; private set; }

		public ApplicationVersionAction(string version)
		{
			ApplicationVersion = version;
		}
	}
}
