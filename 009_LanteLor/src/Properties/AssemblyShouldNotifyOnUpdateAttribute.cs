/*
 * Assembly-level attribute holding one boolean, ShouldNotifyOnUpdate, which is false when the
 * constructor argument is left out.
 */
using System;

namespace LanteLor.Properties
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyShouldNotifyOnUpdateAttribute : Attribute
    {
        public AssemblyShouldNotifyOnUpdateAttribute(bool value = false)
        {
            ShouldNotifyOnUpdate = value;
        }

        public bool ShouldNotifyOnUpdate { get; private set; }
    }
}
