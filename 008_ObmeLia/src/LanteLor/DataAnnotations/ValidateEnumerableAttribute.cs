/*
 * Validation attribute for collection members: each element is checked with
 * ModelValidator.ModelValid, and the first invalid element, or a null element when nulls are not
 * allowed, fails the whole value.
 */
using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using ObmeLia.DataAnnotations;

namespace LanteLor.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class ValidateEnumerableAttribute : ValidationAttribute
    {
        private readonly bool _allowNullElements;

        /// <summary>
        /// Null elements fail validation unless allowNullElements is true.
        /// </summary>
        public ValidateEnumerableAttribute(bool allowNullElements = false)
        {
            _allowNullElements = allowNullElements;
        }

        public override bool IsValid(object value)
        {
            // A null collection passes; only present collections are checked.
            if (value == null)
            {
                return true;
            }

            // Any non-enumerable value fails; a string is IEnumerable, so its characters become
            // the elements.
            if (!(value is IEnumerable enumerableValue))
            {
                return false;
            }

            foreach (object e in enumerableValue)
            {
                if (e == null)
                {
                    if (_allowNullElements)
                    {
                        continue;
                    }
                    return false;
                }

                if (!ModelValidator.ModelValid(e))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
