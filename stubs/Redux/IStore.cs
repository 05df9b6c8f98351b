// Stand-in for the Redux.NET library (not served here), written from this project's callers.
namespace Redux
{
    /// <summary>
    /// A state container. Observing it yields the current state on subscribe, then each new
    /// state after a dispatch, so Rx operators such as DistinctUntilChanged apply to it.
    /// </summary>
    public interface IStore<TState> : IObservable<TState>
    {
        /// <summary>Runs the reducer on the action, publishes the new state and returns the action.</summary>
        IAction Dispatch(IAction action);

        /// <summary>The current state.</summary>
        TState GetState();
    }
}
