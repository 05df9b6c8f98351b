using System.Security.Principal;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Privilege checks on an identity, as the services run them on themselves and on pipe peers.
    /// </summary>
    public static class ServicePrivilegeCheck
    {
        /// <summary>
        /// The well-known SID of the LocalSystem account.
        /// </summary>
        private const string LocalSystemSid = "S-1-5-18";

        public static bool IsLocalSystem(IWindowsIdentity identity)
        {
            return identity?.UserSid == LocalSystemSid;
        }

        /// <summary>
        /// LocalSystem, or an account in the Administrators role.
        /// </summary>
        public static bool HasAdministrativeRights(IWindowsIdentity identity)
        {
            return identity != null && (IsLocalSystem(identity) || identity.IsInRole(WindowsBuiltInRole.Administrator));
        }
    }
}
