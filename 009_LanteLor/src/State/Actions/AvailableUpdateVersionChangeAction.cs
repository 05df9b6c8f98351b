/*
 * Redux action carrying an available update Version, set once in the constructor and not settable
 * from outside afterwards.
 */
using System;
using Redux;

namespace LanteLor.State.Actions
{
    public class AvailableUpdateVersionChangeAction : IAction
    {
        public Version AvailableUpdateVersion { get; private set; }

        public AvailableUpdateVersionChangeAction(Version availableUpdateVersion)
        {
            AvailableUpdateVersion = availableUpdateVersion;
        }
    }
}
