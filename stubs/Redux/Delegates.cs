// Stand-in for the Redux.NET library (not served here), written from this project's callers.
namespace Redux
{
    /// <summary>
    /// Sends an action to a store and returns it. Async action creators receive one
    /// (<c>dispatcher(action)</c>, <c>Redux.Dispatcher reduxDispatch</c>).
    /// </summary>
    public delegate IAction Dispatcher(IAction action);

    /// <summary>Computes the next state from the previous one and an action (AppStateReducer.Execute, AppReducer.ReduceAppState).</summary>
    public delegate TState Reducer<TState>(TState previousState, IAction action);
}
