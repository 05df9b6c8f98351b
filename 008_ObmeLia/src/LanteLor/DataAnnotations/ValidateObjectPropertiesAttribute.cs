/*
 * Validation attribute that checks a nested object member by running ModelValidator.ModelValid on
 * it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ObmeLia.DataAnnotations;

namespace LanteLor.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ValidateObjectPropertiesAttribute : ValidationAttribute 
    {
        public override bool IsValid(object value) 
        {
            // A null member passes; only a present object is validated.
            if (value == null)
            {
                return true;
            }

            return ModelValidator.ModelValid(value);
        }
    }
}
