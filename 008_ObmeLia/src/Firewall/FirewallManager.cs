/*
 * Creates the Windows Firewall policy COM object from its ProgID and returns it as INetFwPolicy2.
 */
using System;
using ObmeLia.Logging;
using NetFwTypeLib;

namespace ObmeLia.Firewall {
    public class FirewallManager : IFirewallManager
    {
        private static readonly ILog logger = LogManager.GetLogger<FirewallManager>();

        public INetFwPolicy2 GetFirewallPolicyManager()
        {
            // Stays null when creation fails, so callers get null instead of an exception; the
            // error is logged and reported.
            INetFwPolicy2 policyManager = null;
            try
            {
                policyManager = (INetFwPolicy2)Activator.CreateInstance(
                    Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            }
            catch (Exception ex)
            {
                logger.ErrorAndReport("Error creating INetFwPolicy manager to analyze the firewall", ex);
            }

            return policyManager;
        }
    }
}
