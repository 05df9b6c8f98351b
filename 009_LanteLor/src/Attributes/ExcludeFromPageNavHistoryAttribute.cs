/*
 * Data-free marker attribute, allowed on classes only; its presence is the whole signal.
 */
using System;

namespace LanteLor.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExcludeFromPageNavHistoryAttribute : Attribute
    {

    }
}
