/*
 * Defines an allow rule that grants a single identity the fixed access mask 4096.
 */
using System.Security.Principal;
using System.Security.AccessControl;

namespace ElveMex.SecurityWrappers
{
    public class QueryLimitedInfoAllowedProcessAccessRule : AccessRule
    {
        /// <summary>
        /// The rule is marked not inherited and has no inheritance flags, so it applies to its own
        /// object alone.
        /// </summary>
        public QueryLimitedInfoAllowedProcessAccessRule(IdentityReference identityReference) :
            base(identityReference, 4096, false, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow)
        {
        }
    }
}
