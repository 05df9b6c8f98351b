using Redux;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Action to signal that we should perform a health check against the device
    /// </summary>
    public class PerformHealthCheckAction : IAction
    {
    }
}
