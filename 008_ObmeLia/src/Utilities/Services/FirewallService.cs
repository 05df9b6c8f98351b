/*
 * Reports whether any of the firewall implementations it was built with is enabled. The
 * constructor rejects a null or empty list, and the check stops at the first implementation that
 * reports enabled.
 */
using ObmeLia.Health.Firewall;

namespace ObmeLia.Utilities.Services
{
    public class FirewallService : IFirewallService
    {
        private List<IFirewall> supportedFirewalls;

        public FirewallService(List<IFirewall> supportedFirewalls)
        {
            if (supportedFirewalls == null || supportedFirewalls.Count == 0)
            {
                throw new ArgumentException("No firewall implementations provided");
            };
            this.supportedFirewalls = supportedFirewalls;
        }

        public bool IsFirewallEnabled()
        {
            return supportedFirewalls.Any(f => f.IsEnabled());
        }

    }
}
