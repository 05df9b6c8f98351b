using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Communication.Rpc;

namespace TrustedPeerMessageBrokerService.Monitoring
{
    /// <summary>
    /// Probes the broker's side of the Device Health App connection for the pipe health watchdog.
    /// </summary>
    public class ElveMexPipeHealthProbe : INamedPipeHealthProbe
    {
        private readonly TrustedPeerMessageBrokerService _broker;

        public ElveMexPipeHealthProbe(TrustedPeerMessageBrokerService broker)
        {
            _broker = broker;
        }

        public Task<bool> CheckHealthAsync(CancellationToken cancellationToken)
        {
            return _broker.CheckHealthAppConnectionAsync().WaitAsync(cancellationToken);
        }
    }
}
