using System;
using System.ComponentModel.DataAnnotations;

namespace ObmeLia.DataAnnotations
{
    /// <summary>
    /// This attribute restricts origin nonces to 32-1024 characters.
    /// and also carries regex restriction.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ValidOriginNonceAttribute : RegularExpressionAttribute
    {
        /// <summary>
        /// Anchored pattern: 32 to 1024 characters, all from A-Z, a-z, 0-9, underscore and hyphen.
        /// A 31-character value fails, and so does one containing padding '='.
        /// </summary>
        public ValidOriginNonceAttribute() : base(@"^[A-Za-z0-9_-]{32,1024}$") { }
    }
}
