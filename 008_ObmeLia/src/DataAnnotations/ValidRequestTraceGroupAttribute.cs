using System;
using System.ComponentModel.DataAnnotations;

namespace ObmeLia.DataAnnotations
{
    /// <summary>
    /// This attribute restricts request trace groups to 100 characters.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ValidRequestTraceGroupAttribute : MaxLengthAttribute
    {
        /// <summary>
        /// Limits length to 100. A null value passes, since the length check only applies to a
        /// present value.
        /// </summary>
        public ValidRequestTraceGroupAttribute() : base(100) { }
    }
}
