/*
 * Internal attribute that records nullability flags as a byte array; the single-byte constructor
 * wraps its flag in a one-element array, so both constructors fill NullableFlags.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Event, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public NullableAttribute(byte flag) => NullableFlags = new byte[] { flag };

        public NullableAttribute(byte[] flags) => NullableFlags = flags;
    }
}
