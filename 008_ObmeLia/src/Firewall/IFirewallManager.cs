/*
 * Supplies the INetFwPolicy2 COM object that holds firewall profile state.
 */
using NetFwTypeLib;

namespace ObmeLia.Firewall
{
    public interface IFirewallManager
    {
        INetFwPolicy2 GetFirewallPolicyManager();
    }
}
