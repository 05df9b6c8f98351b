using ObmeLia.Logging;
using ObmeLia.Monitoring;

namespace TrustedPeerMessageBrokerService.Monitoring
{
    /// <summary>
    /// Restarts the broker's listeners when the Device Health App connection stays unhealthy; the
    /// Device Health App then reconnects.
    /// </summary>
    public class ElveMexRestartFatalActionHandler : IFatalActionHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger<ElveMexRestartFatalActionHandler>();

        private readonly TrustedPeerMessageBrokerService _broker;

        public ElveMexRestartFatalActionHandler(TrustedPeerMessageBrokerService broker)
        {
            _broker = broker;
        }

        public void Handle()
        {
            Logger.Warn("Restarting the trusted peer message broker");
            _broker.Stop();
            _broker.Start();
        }
    }
}
