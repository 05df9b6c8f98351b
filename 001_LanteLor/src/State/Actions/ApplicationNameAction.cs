/*
 * Redux action carrying a name that the reducer copies into AppState.ApplicationName.
 */
using Redux;

namespace LanteLor.State.Actions
{
	public class ApplicationNameAction : IAction
	{
		public string ApplicationName { get; private set; }

		public ApplicationNameAction(string name)
		{
			ApplicationName = name;
		}
	}
}
