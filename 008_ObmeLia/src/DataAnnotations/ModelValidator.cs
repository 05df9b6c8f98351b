/*
 * Validates an object against its data annotation attributes, either reporting a bool, listing
 * failures, or throwing a generic ArgumentException that drops the details.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ObmeLia.DataAnnotations
{
    public static class ModelValidator
    {
        public static void AssertModelValid(object model)
        {
            if (!ModelValid(model))
            {
                throw new ArgumentException("At least one property failed validation");
            }
        }

        public static bool ModelValid(object model)
        {
            List<ValidationResult> results;
            return ModelValid(model, out results);
        }

        public static bool ModelValid(object model, out List<ValidationResult> validationResults)
        {
            var validationContext = new ValidationContext(model);
            validationResults = new List<ValidationResult>();
            // Passing true checks every attribute on every property, not only Required; without it
            // format rules like ValidStandardKey would be skipped.
            return Validator.TryValidateObject(model, validationContext, validationResults, true);
        }
    }
}
