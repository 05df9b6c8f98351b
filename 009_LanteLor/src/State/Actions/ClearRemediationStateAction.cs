using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to signal that remediation state should be cleared until health is failure occurs again
    /// </summary>
    public class ClearRemediationStateAction : IAction
    {
    }
}
