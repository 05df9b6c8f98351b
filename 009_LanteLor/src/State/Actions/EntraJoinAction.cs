/*
 * Redux action carrying EntraIdentifiers, which callers assign after construction through the
 * public setter.
 */
using ObmeLia.Health.Identifiers;
using Redux;

namespace LanteLor.State.Actions
{
    public class EntraJoinAction : IAction
    {
        public EntraIdentifiers Identifiers { get; set; }

        public EntraJoinAction()
        {
        }
    }
}
