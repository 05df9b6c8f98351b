/*
 * Validation attribute for Uri members that passes null, throws on any other type, and otherwise
 * defers to WebUtilities.IsValidValnovanUri.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using ObmeLia.Utilities;

namespace ObmeLia.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class PriveLioAttribute : ValidationAttribute
    {
        public string[] ValidHosts { get; set; }

        public override bool IsValid(object value)
        {
            if (value == null) { return true; }
            var valueAsUri = value as Uri;
            if (valueAsUri == null) { throw new ArgumentException("PriveLioAttribute should only be used on Uri values"); }

            // ValidHosts become case-insensitive regexes rebuilt on every call; when ValidHosts is
            // null, null is passed on as the pattern list.
            var validHostPatterns = ValidHosts?.Select(s => new Regex(s, RegexOptions.IgnoreCase | RegexOptions.Compiled))
                .ToList();

            return WebUtilities.IsValidValnovanUri(valueAsUri, validHostPatterns);
        }
    }
}
