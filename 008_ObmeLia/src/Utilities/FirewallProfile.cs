/*
 * Holds one firewall profile type together with two optional values for its registry state, all
 * set through the constructor and exposed through plain read-write properties. Null is accepted
 * for either optional value.
 */
namespace ObmeLia.Utilities
{
    public class FirewallProfile
    {
        private NetFwTypeLib.NET_FW_PROFILE_TYPE2_ _profileType;
        /// <summary>
        /// Nullable, so null is a third state beside true and false, and readers must check for it.
        /// </summary>
        private bool? _enabledInRegistry;
        private RegistryFirewallType? _registryType;

        public NetFwTypeLib.NET_FW_PROFILE_TYPE2_ ProfileType
        {
            get => _profileType;
            set => _profileType = value;
        }

        public bool? EnabledInRegistry
        {
            get => _enabledInRegistry;
            set => _enabledInRegistry = value;
        }

        public RegistryFirewallType? RegistryType
        {
            get => _registryType;
            set => _registryType = value;
        }

        /// <summary>
        /// The enum is nested, so outside code names it FirewallProfile.RegistryFirewallType.
        /// </summary>
        public enum RegistryFirewallType
        {
            GroupPolicy,
            Mdm
        }

        public FirewallProfile(NetFwTypeLib.NET_FW_PROFILE_TYPE2_ profileType, bool? enabledInRegistry, RegistryFirewallType? registryType)
        {
            ProfileType = profileType;
            EnabledInRegistry = enabledInRegistry;
            RegistryType = registryType;
        }
    }
}
