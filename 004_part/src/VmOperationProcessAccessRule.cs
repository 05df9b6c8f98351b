/*
 * Defines an allow rule that grants an identity only the process VM-operation right, set on the
 * object itself with no inheritance.
 */
using System.Security.AccessControl;
using System.Security.Principal;

public class VmOperationProcessAccessRule : AccessRule
{
    private const int ProcessVmOperation = 0x0008;

    public VmOperationProcessAccessRule(IdentityReference identity)
        : base(identity, ProcessVmOperation, false, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow)
    {

    }
}
