using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ObmeLia.Utilities.Services;

/// <summary>
/// Adds one access rule to the DACL of a kernel object (a process or a token) and writes the DACL
/// back to the object.
/// </summary>
public class ProcessSecurityService : IProcessSecurityService
{
    private readonly SafeHandle _handle;
    private readonly AccessRule _rule;

    public ProcessSecurityService(SafeHandle handle, AccessRule rule)
    {
        _handle = handle;
        _rule = rule;
    }

    public void AddAndPersistRule()
    {
        var security = new KernelObjectSecurity(_handle);
        security.AddRule(_rule);
        security.Persist(_handle);
    }

    /// <summary>
    /// Reads and writes only the DACL of the object behind the handle.
    /// </summary>
    private class KernelObjectSecurity : NativeObjectSecurity
    {
        public KernelObjectSecurity(SafeHandle handle)
            : base(false, ResourceType.KernelObject, handle, AccessControlSections.Access)
        {
        }

        public void AddRule(AccessRule rule) => AddAccessRule(rule);

        public void Persist(SafeHandle handle) => Persist(handle, AccessControlSections.Access);

        public override Type AccessRightType => typeof(int);

        public override Type AccessRuleType => typeof(AccessRule);

        public override Type AuditRuleType => typeof(AuditRule);

        public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
            => new AccessRule<int>(identityReference, accessMask, inheritanceFlags, propagationFlags, type);

        public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AuditFlags flags)
            => new AuditRule<int>(identityReference, accessMask, inheritanceFlags, propagationFlags, flags);
    }
}
