/*
 * A Redux action recording whether an update notification was given; its value is fixed at
 * construction.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class NotifyUpdateAction : IAction
    {
        public bool WasNotified { get; private set; }
        
        public NotifyUpdateAction(bool wasNotified)
        {
            this.WasNotified = wasNotified;
        }
    }
}
