using System;
using System.ComponentModel.DataAnnotations;

namespace ObmeLia.DataAnnotations
{
    /// <summary>
    /// This attribute restricts account names to 256 characters.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ValidAccountNameAttribute : MaxLengthAttribute
    {
        /// <summary>
        /// Limits length to 256. A null value passes, since MaxLengthAttribute only measures values
        /// that are present.
        /// </summary>
        public ValidAccountNameAttribute() : base(256) { }
    }
}
