/*
 * Payload-free Redux action; reducers can only tell it apart by its type.
 */
using Redux;

namespace LanteLor.State.Actions
{
    public class EntraNotJoinedAction : IAction
    {
        public EntraNotJoinedAction()
        {
        }
    }
}
