/*
 * Reports whether the firewall is enabled as a single bool.
 */
namespace ObmeLia.Utilities.Services
{
    public interface IFirewallService
    {
        bool IsFirewallEnabled();
    }
}
