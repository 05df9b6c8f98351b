/*
 * Defines an allow rule that grants a single identity token query access.
 */
using System.Security.Principal;
using System.Security.AccessControl;

namespace ElveMex.SecurityWrappers
{

    public class TokenQueryAllowedAccessRule : AccessRule
    {
        /// <summary>
        /// Casts TokenAccessLevels.Query to the integer mask; the rule is not inherited and has no
        /// inheritance flags.
        /// </summary>
        public TokenQueryAllowedAccessRule(IdentityReference identityReference) :
            base(identityReference, (int)TokenAccessLevels.Query, false, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow)
        {
        }
    }
}
