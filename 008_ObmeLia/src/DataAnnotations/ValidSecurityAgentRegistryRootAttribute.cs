/*
 * Checks that a registry path string begins with a local-machine or current-user hive, comparing
 * its first backslash-separated segment case-insensitively against a fixed list.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ObmeLia.DataAnnotations
{
    /// <summary>
    /// This attribute validates the hive in the registry root of a Windows Security Agent
    /// registry path.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ValidSecurityAgentRegistryRootAttribute : ValidationAttribute
    {
        private static readonly string[] _allowedRoots = { "hklm", "hkey_local_machine", "hkcu", "hkey_current_user" };

        public override bool IsValid(object value)
        {
            if (value == null)
            {
                return true;
            }
            // Everything before the first backslash is lowercased: "HKLM\Software\Agent" gives
            // "hklm", which passes, while a path with no backslash is compared whole.
            var registryRoot = (value as string).Split('\\')[0].ToLowerInvariant();
            ErrorMessage = String.Format("{0} does not start with an allowed hive.", value);
            return _allowedRoots.Contains(registryRoot);
        }
    }
}
