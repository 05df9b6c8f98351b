using System.Security.AccessControl;
using System.Security.Principal;

/// <summary>
/// Allow rule granting only the limited-information query right to this identity, not inherited and
/// not propagated to children.
/// </summary>
public class QueryLimitedInfoAllowedProcessAccessRule : AccessRule
{
    // PROCESS_QUERY_LIMITED_INFORMATION
    private const int ProcessQueryLimitedInformation = 0x1000;

    /// <summary>
    /// Creates an instance of the AccessRule class.
    /// </summary>
    /// <param name="identityReference">Specifies the source of the rule.</param>

    public QueryLimitedInfoAllowedProcessAccessRule(IdentityReference identityReference)
        : base(identityReference, ProcessQueryLimitedInformation, false, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow)
    {
    }
}
