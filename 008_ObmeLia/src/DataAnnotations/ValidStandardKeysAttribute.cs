using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ObmeLia.DataAnnotations
{
    /// <summary>
    /// This attribute is a composition of the ValidStandardKey attribute.
    /// It checks that an enumerable of strings are a valid standard key.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ValidStandardKeysAttribute : ValidationAttribute
    {
        private static readonly ValidStandardKeyAttribute _elementValidator = new ValidStandardKeyAttribute();

        public override bool IsValid(object value)
        {
            // Null counts as valid. Presence is enforced elsewhere if needed.
            if (value == null)
            {
                return true;
            }
            // A value that is not a sequence of strings, such as a single string, fails rather
            // than throwing.
            var valueAsCollection = value as IEnumerable<string>;
            if (valueAsCollection == null)
            {
                return false;
            }
            // An empty sequence passes, since All is true for no elements. Any null or empty
            // element fails before the single-key validator runs.
            return valueAsCollection.All(v => !string.IsNullOrEmpty(v) && _elementValidator.IsValid(v));
        }
    }
}
