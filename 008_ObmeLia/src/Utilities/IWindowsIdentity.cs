/*
 * Exposes a Windows identity's user SID and account domain SID, and checks its roles.
 */
using System.Security.Principal;

namespace ObmeLia.Utilities
{
    public interface IWindowsIdentity
    {
        string UserSid { get; }
        string AccountDomainSid { get; }

        bool IsInRole(WindowsBuiltInRole role);
    }
}
