/*
 * Carries health check data that the reducer merges in, also clearing PerformingHealthCheck.
 */
using ObmeLia.Health;
using Redux;

namespace LanteLor.State.Actions
{
	public class HealthCheckAction : IAction
	{
		public IHealthCheckData Data { get; private set; }

		public HealthCheckAction(IHealthCheckData data)
		{
			Data = data;
		}
	}
}
