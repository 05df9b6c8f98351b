/*
 * Accepts exactly twenty characters, each A to Z or 0 to 9; like any regular expression attribute,
 * null and empty pass.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ObmeLia.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ValidStandardKeyAttribute : RegularExpressionAttribute
    {
        public ValidStandardKeyAttribute() : base(@"^[A-Z0-9]{20}$") { }
    }
}
