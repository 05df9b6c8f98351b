/*
 * Pairs the latest health check result with a flag for whether a check is running; both are freely
 * settable and nothing here keeps them in step.
 */
using ObmeLia.Health;

namespace LanteLor.State
{
    public class HealthState
    {
        private IHealthCheckData _healthCheckData;
        public IHealthCheckData HealthCheckData { get => _healthCheckData; set => _healthCheckData = value; }
        private bool _performingHealthCheck;
        public bool PerformingHealthCheck { get => _performingHealthCheck; set => _performingHealthCheck = value; }
    }
}
