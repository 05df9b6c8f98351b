/*
 * Redux action carrying one boolean, WasNotified, which is fixed at construction because its
 * setter is private.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class NotifyUpdateAction : IAction
    {
        public NotifyUpdateAction(bool wasNotified)
        {
            WasNotified = wasNotified;
        }

        public bool WasNotified { get; private set; }
    }
}
