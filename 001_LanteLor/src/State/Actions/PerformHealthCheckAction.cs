/*
 * Action with no payload; the reducer sets PerformingHealthCheck to true.
 */
using Redux;

namespace LanteLor.State.Actions
{
	public class PerformHealthCheckAction : IAction
	{
		public PerformHealthCheckAction()
		{

		}
	}
}
