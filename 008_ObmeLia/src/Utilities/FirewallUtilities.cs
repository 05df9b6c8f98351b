using Microsoft.Win32;
using NetFwTypeLib;
using ObmeLia.Firewall;
using ObmeLia.Utilities.Services;
using static ObmeLia.Configuration.Constants.Registry.Firewall;

namespace ObmeLia.Utilities
{
    public static class FirewallUtilities
    {
        /// <summary>
        /// Profiles are checked in this order, and the first active profile found off decides the
        /// result.
        /// </summary>
        private static readonly NET_FW_PROFILE_TYPE2_[] Profiles =
        {
            NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN,
            NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE,
            NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC
        };

        /// <summary>
        /// True when the firewall is on in every profile currently active. A profile's setting
        /// from group policy wins over one from device management, which wins over the local
        /// setting.
        /// </summary>
        public static bool IsFirewallEnabled(IFirewallManager firewallManager, IRegistryService registryService)
        {
            var policy = firewallManager.GetFirewallPolicyManager();
            // Without a policy manager, the firewall counts as disabled.
            if (policy == null)
            {
                return false;
            }

            var currentProfiles = policy.CurrentProfileTypes;
            // CurrentProfileTypes is a bit mask, so several profiles can be active at once, and
            // each must be on. With no active profile, the result is true.
            foreach (var profileType in Profiles.Where(profile => (currentProfiles & (int)profile) != 0))
            {
                var profile = GetRegistryProfile(profileType, registryService);
                // The live policy value is used only when neither group policy nor device
                // management sets the profile in the registry.
                if (!(profile.EnabledInRegistry ?? policy[profileType]))
                {
                    return false;
                }
            }

            return true;
        }

        private static FirewallProfile GetRegistryProfile(NET_FW_PROFILE_TYPE2_ profileType, IRegistryService registryService)
        {
            var (groupPolicyPaths, mdmPath) = profileType switch
            {
                NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN => (new[] { GroupPolicyDomainProfile }, MdmDomainProfile),
                NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE => (new[] { GroupPolicyPrivateProfile, GroupPolicyStandardProfile }, MdmPrivateProfile),
                _ => (new[] { GroupPolicyPublicProfile }, MdmPublicProfile)
            };

            foreach (var path in groupPolicyPaths)
            {
                var enabled = ReadEnabled(registryService, path);
                if (enabled.HasValue)
                {
                    return new FirewallProfile(profileType, enabled, FirewallProfile.RegistryFirewallType.GroupPolicy);
                }
            }

            var mdmEnabled = ReadEnabled(registryService, mdmPath);
            // The source is null when neither group policy nor device management has a value.
            return new FirewallProfile(profileType, mdmEnabled, mdmEnabled.HasValue ? FirewallProfile.RegistryFirewallType.Mdm : null);
        }

        /// <summary>
        /// The EnableFirewall value under the key, or null where the key or value is absent.
        /// </summary>
        private static bool? ReadEnabled(IRegistryService registryService, string subkey)
        {
            var value = registryService.RetrieveSubKeyRegistryValue(RegistryHive.LocalMachine, RegistryView.Registry64, subkey, EnabledValue);
            // Any nonzero integer means on, so "2" gives true. A missing or non-numeric value
            // gives null. Only the 64-bit view is read.
            return int.TryParse(value, out var enabled) ? enabled != 0 : null;
        }
    }
}
