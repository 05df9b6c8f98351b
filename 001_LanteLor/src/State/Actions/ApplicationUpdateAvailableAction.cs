/*
 * Redux action carrying a flag that the reducer copies into AppState.ApplicationUpdateAvailable,
 * whether true or false.
 */
using Redux;

namespace LanteLor.State.Actions
{
	public class ApplicationUpdateAvailableAction : IAction
	{
		public bool ApplicationUpdateAvailable { get; private set; }

		public ApplicationUpdateAvailableAction(bool updateAvailable)
		{
			ApplicationUpdateAvailable = updateAvailable;
		}
	}
}
