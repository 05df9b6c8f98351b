using System.Security.AccessControl;
using System.Security.Principal;

public class TokenQueryAllowedAccessRule : AccessRule
{
    // TOKEN_QUERY
    private const int TokenQuery = 0x0008;

    /// <summary>
    /// Creates an access rule that lets the identity query a token.
    /// </summary>
    /// <param name="identityReference">Specifies the source of the rule.</param>
    public TokenQueryAllowedAccessRule(IdentityReference identityReference)
        : base(identityReference, TokenQuery, false, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow)
    {
    }
}
